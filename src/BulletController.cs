/*
 * Moves a projectile along its local up axis, scaled by speed and direction, while play is active.
 * It removes itself once the game ends or a level transition starts.
 */
using UnityEngine;

public class BulletController : MonoBehaviour
{
    public int direction = 1;
    public int speed = 4;

    public string tagToAvoid = "player";

    public GameManager gameManager;

    // Start is called before the first frame update
    private void Start()
    {
        gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
    }

    // Update is called once per frame
    void Update()
    {
        if (gameManager.gameOver || gameManager.inLevelTransition)
        {
            Destroy(gameObject);
        }
        if (gameManager.gameActive)
        {
            transform.position += transform.up * speed * direction * Time.deltaTime;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // The tag test ignores case, so "Player" matches the default "player". Tags containing
        // "bullet" also pass through.
        if (other.tag.ToLower() != tagToAvoid.ToLower() && !other.tag.ToLower().Contains("bullet"))
        {
            Destroy(gameObject);
        }
    }
}
