/*
 * Handles the player ship's shooting and being hit. Space fires a bullet just above the ship, with
 * a short cooldown. An enemy bullet costs a life through GameManager unless the ship is
 * invincible. After a respawn, GameManager calls SetInvincible to start a blinking grace period.
 * On start the ship registers its own object as GameManager.player.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public GameObject bullet;
    public float bulletCooldownTime = 0.1f;
    public float bulletCurrentCooldownTime;
    public bool bulletCooldown;
    public GameManager gameManager;

    public float invincibilityTime = 3;
    public float currentInvincibilityTime;
    public bool invincible;
    private float lastInvincibilityTimeChecked;
    // Start is called before the first frame update
    void Start()
    {
        gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        gameManager.player = gameObject;
        bulletCurrentCooldownTime = 0;
        bulletCooldown = false;
        currentInvincibilityTime = invincibilityTime;
        invincible = false;
        invincibilityTime = 3;
    }

    // Update is called once per frame
    void Update()
    {
        if (!gameManager.gameActive) { return; }
        if (invincible)
        {
            // The sprite toggles each time the timer drops another 0.1 seconds below the last
            // toggle. A 3-second period therefore blinks about 30 times, and the sprite is forced
            // visible at the end.
            if (currentInvincibilityTime <= (lastInvincibilityTimeChecked - 0.1f))
            {
                lastInvincibilityTimeChecked = currentInvincibilityTime;
                GetComponentInChildren<SpriteRenderer>().enabled = !GetComponentInChildren<SpriteRenderer>().enabled;
            }
            currentInvincibilityTime -= Time.deltaTime;
            if (currentInvincibilityTime <= 0)
            {
                GetComponentInChildren<SpriteRenderer>().enabled = true;
                invincible = false;
            }
        }
        if (bulletCooldown)
        {
            bulletCurrentCooldownTime += Time.deltaTime;
            if (bulletCurrentCooldownTime >= bulletCooldownTime)
            {
                bulletCooldown = false;
                bulletCurrentCooldownTime = 0;
            }
        }
        // GetKeyDown fires once per press. The cooldown then blocks another shot for 0.1 seconds.
        if (Input.GetKeyDown(KeyCode.Space) && !bulletCooldown)
        {
            bulletCooldown = true;
            Instantiate(bullet, new Vector2(transform.position.x, transform.position.y + 0.5f), Quaternion.identity);
        }
    }

    public void SetInvincible()
    {
        // Setting both values to the full period makes the first blink happen 0.1 seconds in.
        lastInvincibilityTimeChecked = invincibilityTime;
        currentInvincibilityTime = invincibilityTime;
        invincible = true;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.tag == "enemyBullet" && !invincible)
        {
            gameManager.PlayerDestroyed(this.gameObject);
        }
    }


}
