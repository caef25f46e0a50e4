/*
 * Holds the shared state of a round: the 5×10 enemy grid, score, lives, level, and a timed
 * multiplication question that pauses play. Other scripts poll gameActive, gameOver and
 * inLevelTransition each frame to decide whether to move or shoot. They call back into
 * ChangeEnemyMovement, EnemyDestroyed and PlayerDestroyed. SetupLevel runs as a coroutine so the
 * flashing level banner finishes before gameActive turns true. Clearing every enemy raises the
 * level and runs it again with faster enemies and larger question factors.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    public int enemyMovement = 1;
    public GameObject enemyPrefab;
    public float enemySpeed = 1;
    /// <summary>
    /// Indexed [row][column], with row 4 as the lowest row. Dead enemies stay in the list as
    /// destroyed objects, which compare equal to null.
    /// </summary>
    public List<List<EnemyController>> enemiesList = new List<List<EnemyController>>();
    /// <summary>
    /// Remembers which wall last turned the formation, so only the first enemy to reach a wall
    /// triggers a turn.
    /// </summary>
    public string lastWall = "";
    public GameObject playerPrefab;

    public bool enemiesMovingDown = false;
    public int enemyCount;

    public int score;

    public int lives;
    private int maxLives = 3;

    public bool respawnPlayer;
    public float currentRespawnTime;
    public float timeToRespawn = 2f;

    public Text scoreText;

    public bool gameOver;

    public GameObject questionPanel;
    public Text questionText;
    public InputField answerText;
    public Text questionTimerText;
    public Button questionButton;

    public float questionTimer;

    public float timeBeforeQuestion = 60f;
    public float currentTimeBeforeQuestion;

    public bool inQuestion;
    public int questionNum1;

    public int questionNum2;

    public Text nextQuestionText;

    public GameObject player;

    public GameObject gameOverScreen;
    public bool gameActive = true;

    public int maxQuestionNumber;
    public int minQuestionNumber;

    public int level = 1;

    public int secondsToAnswerQuestion = 20;

    public bool inLevelTransition = true;

    public Text displayLevelText;

    // Start is called before the first frame update
    void Start()
    {
        maxQuestionNumber = 5;
        minQuestionNumber = 0;
        NewGame();
    }

    // Update is called once per frame
    void Update()
    {
        if (gameOver == true)
        {
            Debug.Log("game over");
            return;
        }
        // The question countdown advances only during normal play. It pauses during level
        // transitions and while a question is open.
        if (gameActive && !inQuestion) { currentTimeBeforeQuestion += Time.deltaTime; }
        if (currentTimeBeforeQuestion >= timeBeforeQuestion && !inQuestion)
        {
            SpawnQuestion();
        }
        else if (!inQuestion)
        {
            // The label is reset only while more than ten seconds remain before the next question.
            if (!(timeBeforeQuestion - currentTimeBeforeQuestion <= 10))
            {
                nextQuestionText.text = "Nova Learning";
            }
            
        } else if (inQuestion)
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                SubmitAnswer();
            }
            questionTimer -= Time.deltaTime;
            questionTimerText.text = ((int)questionTimer).ToString();
            // Running out of time costs a life, like a wrong answer, and resumes play.
            if (questionTimer <= 0)
            {
                currentTimeBeforeQuestion = 0;
                inQuestion = false;
                gameActive = true;
                PlayerDestroyed(player);
                
                questionPanel.SetActive(false);
            }
        }
        // The respawn delay counts even while play is paused. EnablePlayer then restores the ship
        // at its start point with invincibility.
        if (respawnPlayer)
        {
            currentRespawnTime += Time.deltaTime;
            if (currentRespawnTime >= timeToRespawn)
            {
                currentRespawnTime = 0;
                respawnPlayer = false;
                EnablePlayer();
            }
        }
    }

    public void SubmitAnswer()
    {
        gameActive = true;
        inQuestion = false;
        currentTimeBeforeQuestion = 0f;
        Debug.Log("Submitting answer");
        int answer;
        // An entry that does not parse leaves answer at 0, so empty input counts as correct
        // whenever either factor is 0.
        int.TryParse(answerText.text, out answer);
        questionPanel.SetActive(false);
        if (answer == questionNum1 * questionNum2)
        {
            Debug.Log("Correct!");
        }
        else
        {
            PlayerDestroyed(player);
        }
    }

    private void SpawnQuestion()
    {
        if (gameOver)
        {
            return;
        }
        gameActive = false;
        inQuestion = true;
        questionPanel.SetActive(true);

        // Integer Random.Range excludes the maximum, so with 0 and 5 each factor is 0 to 4.
        questionNum1 = Random.Range(minQuestionNumber, maxQuestionNumber);
        questionNum2 = Random.Range(minQuestionNumber, maxQuestionNumber);

        questionText.text = "What is " + questionNum1 + " X " + questionNum2;

        questionTimer = secondsToAnswerQuestion;

        answerText.text = "";
        questionTimerText.text = questionTimer.ToString();

        // Focuses the field so the player can type at once and press Return to submit.
        answerText.Select();
        answerText.ActivateInputField();
    }

    public void NewGame()
    {
        level = 1;
        inLevelTransition = true;
        StartCoroutine(SetupLevel());
    }

    private IEnumerator SetupLevel()
    {
        gameActive = false;
        // Level 1 resets score, lives and the player. Later levels add 0.2 to enemySpeed while it
        // is below 4, and 1 to maxQuestionNumber while it is below 20. For example, level 2 has
        // speed 1.2 and factors 0 to 5.
        if (level == 1)
        {
            timeBeforeQuestion = 10;
            enemySpeed = 1;
            score = 0;
            scoreText.text = "Score: " + score.ToString();
            gameOverScreen.SetActive(false);
            score = 0;
            lives = maxLives;
            ResetLivesUI();
            SetLivesUI();
            SpawnPlayer();
        } else
        {
            if (enemySpeed < 4)
            {
                enemySpeed += 0.2f;
            }
            player.transform.position = new Vector2(0, -4.36f);
            Debug.Log("Setting player pos");
            if (maxQuestionNumber < 20)
            {
                maxQuestionNumber += 1;
            }
        }
        SpawnEnemies();
        displayLevelText.text = "Level " + level;
        displayLevelText.enabled = false;
        // Five toggles starting from hidden end with the text shown after 2.5 seconds. It then
        // stays on for two more seconds before play resumes.
        for (int i = 0; i < 5; i++)
        {
            displayLevelText.enabled = !displayLevelText.enabled;
            yield return new WaitForSeconds(0.5f);
        }
        displayLevelText.enabled = true;

        yield return new WaitForSeconds(2f);

        displayLevelText.enabled = false;
        inLevelTransition = false;
        gameActive = true;
        gameOver = false;
    }

    private void FinishedLevel()
    {
        level += 1;
        gameActive = false;
        inLevelTransition = true;
        StartCoroutine(SetupLevel());
    }

    private void SpawnPlayer()
    {
        player = Instantiate(playerPrefab, new Vector2(0, -4.36f), Quaternion.identity);
    }

    private void EnablePlayer()
    {
        player.SetActive(true);
        player.transform.position = new Vector2(0, -4.36f);
        player.GetComponent<PlayerController>().SetInvincible();
    }

    private void ResetLivesUI()
    {
        // Shows Life1 up to Life{lives}. SetLivesUI then hides the rest up to maxLives.
        for (int i = 0; i < lives; i++)
        {
            GameObject.Find("Life" + (i + 1)).GetComponent<SpriteRenderer>().enabled = true;
        }
    }

    private void SetLivesUI()
    {
        // With 2 lives this hides only Life3; at 0 lives it hides Life1 to Life3.
        for (int i = lives; i < maxLives; i++)
        {
            GameObject.Find("Life" + (i + 1)).GetComponent<SpriteRenderer>().enabled = false;
        }
    }

    public void SpawnEnemies()
    {
        int numRows = 5;
        int numCols = 10;

        float startX = -7f;
        float currentX = startX;

        float space = 1.4f;

        float startY = 3.5f;

        float newY = -1;
        // Fifty enemies are placed in rows at y 3.5 down to -0.5 and columns at x -7 to 5.6, 1.4
        // apart.
        enemyCount = numRows * numCols;
        enemiesList.Clear();
        for (int y = 0; y < numRows; y++)
        {
            List<EnemyController> row = new List<EnemyController>();
            for (int x = 0; x < numCols; x++)
            {
                GameObject newEnemy = Instantiate(enemyPrefab, new Vector2(currentX, startY), Quaternion.identity);
                EnemyController newEnemyController = newEnemy.GetComponent<EnemyController>();
                // Only the last row created, which is lowest on screen, starts able to shoot.
                if (y == numRows - 1)
                {
                    newEnemyController.isInFront = true;
                }
                newEnemyController.rowIndex = y;
                newEnemyController.columnIndex = x;
                row.Add(newEnemyController);
                currentX += space;
            }
            enemiesList.Add(row);
            startY += newY;
            currentX = startX;
        }
    }

    public void ChangeEnemyMovement(string wall)
    {
        // Every enemy starts descending and the horizontal sign flips. Further reports from the
        // same wall are ignored until the other wall is hit.
        if (wall != lastWall)
        {
            for (int y = 0; y < enemiesList.Count; y++)
            {
                for (int x = 0; x < enemiesList[y].Count; x++)
                {
                    enemiesList[y][x].movingDown = true;
                }
            }
            lastWall = wall;
            enemyMovement *= -1;
        }
    }

    public void PlayerDestroyed(GameObject player)
    {
        lives -= 1;
        SetLivesUI();

        player.SetActive(false);

        // At zero lives the remaining enemies are destroyed and the grid emptied. Bullets remove
        // themselves once they see gameOver.
        if (lives <= 0)
        {
            gameOver = true;
            DespawnEnemies();
            enemiesList.Clear();
            gameOverScreen.SetActive(true);
            return;
        }
        else
        {
            respawnPlayer = true;
        }
    }

    private void DespawnEnemies()
    {
        for (int y = 0; y < enemiesList.Count; y++)
        {
            for (int x = 0; x < enemiesList[y].Count; x++)
            {
                if (enemiesList[y][x] != null)
                {
                    Destroy(enemiesList[y][x].gameObject);
                }
            }
        }
    }

    public void EnemyDestroyed(EnemyController enemyController)
    {
        score += 10;
        scoreText.text = "Score: " + score.ToString();

        enemyCount -= 1;

        // Walks up the same column to the nearest living enemy and makes it the shooter. For
        // example, if the enemy at row 4, column 2 dies while row 3 there is already dead, row 2
        // takes over.
        if (enemyController.isInFront)
        {
            int newY = enemyController.rowIndex - 1;
            int newX = enemyController.columnIndex;
            bool foundEnemy = false;
            while (newY >= 0 && !foundEnemy)
            {
                Debug.Log("Trying to find new enemy on row: " + newY);
                if (enemiesList[newY][newX] != null)
                {
                    Debug.Log("New enemy in front: " + enemiesList[newY][newX].rowIndex);
                    enemiesList[newY][newX].isInFront = true;
                    foundEnemy = true;
                }
                newY--;
            }
        }
        Destroy(enemyController.gameObject);
        // Killing the last of the 50 starts the next level through FinishedLevel.
        if (enemyCount == 0) 
        {
            FinishedLevel();
        }
    }
}
