/*
 * Drives one invader in the grid that GameManager builds. While play is active it slides sideways
 * at the shared speed and direction, and steps down a fixed height when GameManager flips
 * movingDown. It fires at random intervals only while it is a front enemy. It reports wall contact
 * and its own death back to GameManager.
 */
using UnityEngine;

public class EnemyController : MonoBehaviour
{
    public GameManager gameManager;

    /// <summary>
    /// Only enemies with this flag shoot. GameManager sets it for the lowest row and passes it up a
    /// column when a front enemy dies.
    /// </summary>
    public bool isInFront;

    public float lastYBeforeMovingDown;

    public int rowIndex;
    public int columnIndex;
    public GameObject bullet;
    public float currentTimeBeforeShoot;

    public float yToMoveDown = 0.2f;
    public float randomBulletMax = 7;
    public float randomBulletMin = 2;
    public float randomTimeToShootBullet;

    public bool movingDown = false;

    public int health = 2;

    private Animator animator;

    // Start is called before the first frame update
    void Start()
    {
        animator = GetComponent<Animator>();
        animator.SetInteger("health", health);
        gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        yToMoveDown = 0.2f;
        randomTimeToShootBullet = Random.Range(randomBulletMin, randomBulletMax);
    }

    // Update is called once per frame
    void Update()
    {
        if (!gameManager.gameActive) { return; }
        if (isInFront)
        {
            currentTimeBeforeShoot += Time.deltaTime;
            if (currentTimeBeforeShoot >= randomTimeToShootBullet)
            {
                SpawnBullet();
                currentTimeBeforeShoot = 0;
                // A new delay of 2 to 7 seconds is drawn after every shot, so enemies in the front
                // row fire out of step.
                randomTimeToShootBullet = Random.Range(randomBulletMin, randomBulletMax);
            }
        }
        if (movingDown)
        {
            transform.position += transform.up * -gameManager.enemySpeed * Time.deltaTime;
            // The drop is measured from the y recorded on the last sideways frame. With
            // yToMoveDown 0.2 and enemySpeed 1, it lasts about 0.2 seconds.
            float distanceYMoved = lastYBeforeMovingDown - transform.position.y;
            if (distanceYMoved >= yToMoveDown)
            {
                movingDown = false;
            }
        } else
        {
            lastYBeforeMovingDown = transform.position.y;
            transform.position += (transform.right * gameManager.enemySpeed * gameManager.enemyMovement) * Time.deltaTime;
        }
    }
    private void LateUpdate()
    {
        if (!gameManager.gameActive) { return; }
        // LateUpdate runs after every enemy has moved this frame. Every enemy past ±10.5 reports,
        // but GameManager ignores repeats from the same wall.
        if (transform.position.x >= 10.5f || transform.position.x <= -10.5f)
        {
            string wall = "left";
            if (transform.position.x >= 10.5f)
            {
                wall = "right";
            }
            gameManager.ChangeEnemyMovement(wall);
        }
    }

    public void SpawnBullet()
    {
        Instantiate(bullet, new Vector2(transform.position.x, transform.position.y - 0.5f), Quaternion.identity);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Once health reaches 0, later hits are skipped, so the same enemy is not reported again
        // before Destroy takes effect.
        if (other.tag == "playerBullet" && health != 0)
        {
            health--;
            animator.SetInteger("health", health);
            if (health <= 0) {
                gameManager.EnemyDestroyed(this);
            }
        }
    }
}
