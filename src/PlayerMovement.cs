/*
 * Moves the player sideways with the arrow keys or A and D while play is active, stopping near x
 * ±10.5.
 */
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    public float speed = 6f;
    private int movement = 1;
    private float bounds = 10.5f;

    private GameManager gameManager;
    // Start is called before the first frame update
    void Start()
    {
        gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!gameManager.gameActive) { return; }
        // Right wins when both directions are held. The bound is checked before moving.
        if ((Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D)) && transform.position.x < bounds)
        {
            transform.position += transform.right * speed * Time.deltaTime;
        } else if ((Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A)) && transform.position.x > -bounds)
        {
            transform.position += (transform.right * -speed) * Time.deltaTime;
        }
        
    }
}
