/*
 * Plays the Game scene that Play builds, frame by frame through Play.Wait and Play.Run as the
 * console host does, and checks positions, counts and texts against numbers worked out from 1/60 s
 * frames. The constructor loads a fresh scene and runs one frame, so every behaviour has had Start
 * before a test reads the GameManager. Engine and Input state is static, so parallel tests are
 * turned off for the assembly. Fire drops bullet clones straight onto a target, and one
 * Play.Wait(0) then resolves the hit.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test loads the Game scene that play/ builds and plays it frame by frame, as play/ does.
public class GameTests
{
    private readonly GameManager game;

    public GameTests()
    {
        Play.AddScenes();
        SceneManager.LoadScene("Game");
        Play.Wait(0);
        game = GameObject.Find("GameManager").GetComponent<GameManager>();
    }

    private static EnemyController[] Enemies => Object.FindObjectsOfType<EnemyController>();

    /// <summary>
    /// Play.AddGame sets the enemy bullet prefab to direction -1; player shots are the ones counted
    /// with 1.
    /// </summary>
    private static BulletController[] Bullets(int direction) => Object.FindObjectsOfType<BulletController>().Where(b => b.direction == direction).ToArray();

    private Vector3 PlayerPosition => game.player.transform.position;

    // The level's title shows for 4.5 s before play starts.
    private static void StartPlay() => Play.Wait(4.5f);

    // A bullet of the player's or an enemy's prefab, placed where it touches what is there.
    private void Fire(bool fromPlayer, Vector3 at)
    {
        var prefab = fromPlayer ? game.playerPrefab.GetComponent<PlayerController>().bullet : game.enemyPrefab.GetComponent<EnemyController>().bullet;
        // The clone is started in the next frame before the contact pass, so its overlap is
        // reported in that same frame.
        Object.Instantiate(prefab, at, Quaternion.identity);
    }

    private void Kill(EnemyController enemy)
    {
        Fire(true, enemy.transform.position);
        Fire(true, enemy.transform.position);
        Play.Wait(0);
    }

    [Fact]
    public void MenuButtonStartsTheGame()
    {
        SceneManager.LoadScene("Menu");
        Play.Run("click Play");
        Assert.NotNull(GameObject.Find("GameManager"));
        Assert.Null(GameObject.Find("Play"));
    }

    [Fact]
    public void NewGameSetsUpLevelOne()
    {
        Assert.Equal((0f, -4.36f), (PlayerPosition.x, PlayerPosition.y));
        Assert.Equal(50, Enemies.Length);
        // x = -7 + 1.4 * column runs from -7 to 5.6 and y = 3.5 - row from 3.5 to -0.5; only the
        // bottom row, 4, is in front.
        for (int row = 0; row < 5; row++)
        {
            for (int column = 0; column < 10; column++)
            {
                var enemy = game.enemiesList[row][column];
                Assert.Equal(-7 + 1.4 * column, enemy.transform.position.x, 3);
                Assert.Equal(3.5 - row, enemy.transform.position.y, 3);
                Assert.Equal(row == 4, enemy.isInFront);
            }
        }
        Assert.Equal("Level 1", game.displayLevelText.text);
        // Five samples 30 frames apart, starting one frame after load, alternate shown and hidden;
        // after 2.5 s the title is still up, and 2 s more reach the 4.5 s at which play starts.
        var blinks = new bool[5];
        for (int i = 0; i < 5; i++)
        {
            blinks[i] = game.displayLevelText.enabled;
            Play.Wait(0.5f);
        }
        Assert.Equal(new[] { true, false, true, false, true }, blinks);
        Assert.True(game.displayLevelText.enabled && !game.gameActive);
        Play.Wait(2);
        Assert.True(!game.displayLevelText.enabled && game.gameActive);
        Assert.Equal(1, game.level);
        Assert.Equal("Score: 0", game.scoreText.text);
        Assert.Equal(3, game.lives);
        Assert.All(new[] { "Life1", "Life2", "Life3" }, life => Assert.True(GameObject.Find(life).GetComponent<SpriteRenderer>().enabled));
    }

    [Fact]
    public void PlayerMovesSixUnitsASecondUpToTheWall()
    {
        // One second is 60 frames, so 6 units a second; with LeftArrow also held, D still adds 1.5
        // in 15 frames, and A takes it back.
        StartPlay();
        Play.Run("hold RightArrow 1");
        Assert.Equal(6, PlayerPosition.x, 3);
        Input.Press(KeyCode.LeftArrow);
        Play.Run("hold D 0.25");
        Input.Release(KeyCode.LeftArrow);
        Assert.Equal(7.5, PlayerPosition.x, 3);
        Play.Run("hold A 0.25");
        Assert.Equal(6, PlayerPosition.x, 3);
        Play.Run("hold RightArrow 0.8");
        Assert.InRange(PlayerPosition.x, 10.5f, 10.6f);
    }

    [Fact]
    public void SpaceFiresOneBulletAPressAtMostEveryTenthOfASecond()
    {
        StartPlay();
        Play.Run("hold Space 0.5");
        Assert.Single(Bullets(1));
        Play.Run("press Space");
        var shot = Bullets(1).Last().transform;
        Assert.Equal(0f, shot.position.x);
        Assert.Equal(-3.86, shot.position.y, 3);
        Play.Run("press Space");
        Assert.Equal(2, Bullets(1).Length);
        Play.Wait(0.25f);
        // A clone made during a frame gets no messages until the next one, so the shot moves in
        // the frame of the second press and the 15 of the wait: 16 frames at 4 units a second.
        Assert.Equal(-3.86 + 4 * 16 / 60.0, shot.position.y, 3);
    }

    [Fact]
    public void TwoHitsKillAnEnemyForTenPointsAndPassItsShotUp()
    {
        StartPlay();
        // Bottom row, column 3, so the enemy above it, [3][3], takes over as front once it dies.
        var target = game.enemiesList[4][3];
        Fire(true, target.transform.position);
        Play.Wait(0);
        Assert.Equal(1, target.health);
        Assert.Empty(Bullets(1));
        Fire(true, target.transform.position);
        Play.Wait(0);
        Assert.True(target == null);
        Assert.Equal(49, Enemies.Length);
        Assert.Equal("Score: 10", game.scoreText.text);
        Assert.True(game.enemiesList[3][3].isInFront);
    }

    [Fact]
    public void FormationTurnsOnceAtTheWallAndStepsDown()
    {
        StartPlay();
        var corner = game.enemiesList[0][9].transform;
        Play.Wait(4.8f);
        Assert.Equal(1, game.enemyMovement);
        Assert.Equal(10.4, corner.position.x, 1);
        // The top-right enemy starts at x 5.6, so 10.4 after 4.8 s is one unit a second; by the
        // next samples it has turned at the right wall, moves left about 0.5 per half second and
        // has stepped down to about 3.3.
        Play.Wait(0.5f);
        float x = corner.position.x;
        Play.Wait(0.5f);
        Assert.Equal((-1, "right"), (game.enemyMovement, game.lastWall));
        Assert.InRange(corner.position.x, x - 0.52f, x - 0.48f);
        Assert.Equal(3.3, corner.position.y, 1);
    }

    [Fact]
    public void ShootersFireDownAfterTheirRandomDelayAndDrawAgain()
    {
        StartPlay();
        // The front-row enemy with the shortest delay fires first, that delay counted from the
        // start of play.
        var first = Enemies.Where(e => e.isInFront).OrderBy(e => e.randomTimeToShootBullet).First();
        float delay = first.randomTimeToShootBullet;
        Assert.InRange(delay, 2, 7);
        Play.Wait(delay - 0.1f);
        Assert.Empty(Bullets(-1));
        Play.Wait(0.2f);
        Assert.NotEmpty(Bullets(-1));
        Assert.Contains(Bullets(-1), b => b.transform.position.y < first.transform.position.y - 0.8f);
        Assert.InRange(first.currentTimeBeforeShoot, 0, 0.2f);
        Assert.InRange(first.randomTimeToShootBullet, 2, 7);
        Assert.NotEqual(delay, first.randomTimeToShootBullet);
    }

    [Fact]
    public void EnemyBulletCostsALifeAndThePlayerComesBackBlinking()
    {
        StartPlay();
        var player = game.player;
        var sprite = player.GetComponent<SpriteRenderer>();
        Play.Run("hold RightArrow 0.5");
        Fire(false, PlayerPosition);
        Play.Wait(0);
        Assert.Equal(2, game.lives);
        Assert.False(GameObject.Find("Life3").GetComponent<SpriteRenderer>().enabled);
        Assert.False(player.activeSelf);
        // Moving right first put the player at x 3, so the return to the spawn point shows; six
        // 0.05 s waits, 3 frames each, must catch the sprite flipping.
        Play.Wait(2);
        Assert.True(player.activeSelf && player.GetComponent<PlayerController>().invincible);
        Assert.Equal((0f, -4.36f), (PlayerPosition.x, PlayerPosition.y));
        bool shown = sprite.enabled, blinked = false;
        for (int i = 0; i < 6; i++)
        {
            Play.Wait(0.05f);
            blinked |= sprite.enabled != shown;
        }
        Assert.True(blinked);
        Play.Wait(3);
        Assert.True(sprite.enabled && !player.GetComponent<PlayerController>().invincible);
    }

    [Fact]
    public void QuestionFreezesPlayAndARightAnswerResumesIt()
    {
        StartPlay();
        // 4.5 s of title and 10.1 s of play bring up the question; 0.1 s into the countdown the
        // timer reads 19.
        Play.Wait(10.1f);
        Assert.True(game.questionPanel.activeSelf);
        Assert.Equal($"What is {game.questionNum1} X {game.questionNum2}", game.questionText.text);
        Assert.Equal("19", game.questionTimerText.text);
        var enemy = game.enemiesList[0][0].transform.position;
        int lives = game.lives;
        // Holding right for a second moves neither the player nor the top-left enemy while the
        // question is up.
        Play.Run("hold RightArrow 1");
        Assert.Equal((0f, enemy), (PlayerPosition.x, game.enemiesList[0][0].transform.position));
        Play.Run("type " + game.questionNum1 * game.questionNum2);
        Play.Run("press Return");
        Assert.True(!game.questionPanel.activeSelf && game.gameActive);
        Assert.Equal(lives, game.lives);
    }

    [Fact]
    public void KillingTheLastEnemyStartsAFasterLevelTwo()
    {
        StartPlay();
        Play.Run("hold LeftArrow 0.5");
        // A stray shot at (-10, -2) touches nothing, so its absence afterwards comes from the
        // level change.
        Fire(true, new Vector2(-10, -2));
        foreach (var enemy in Enemies)
        {
            Fire(true, enemy.transform.position);
            Fire(true, enemy.transform.position);
        }
        // All 50 die in one frame: 50 times 10 points is 500, and level 2 brings speed 1.2 and
        // questions up to 6.
        Play.Wait(0);
        Assert.Equal((2, "Level 2", "Score: 500"), (game.level, game.displayLevelText.text, game.scoreText.text));
        Assert.Equal((1.2, 6), (System.Math.Round(game.enemySpeed, 3), game.maxQuestionNumber));
        Assert.Equal((0f, -4.36f), (PlayerPosition.x, PlayerPosition.y));
        Assert.Equal(50, Enemies.Length);
        Assert.Empty(Bullets(1));
    }

    [Fact]
    public void LosingTheLastLifeEndsTheGame()
    {
        StartPlay();
        // One life left makes the next hit the last; the stray enemy shot at (-10, 0) touches
        // nothing, so its removal comes from the game ending.
        game.lives = 1;
        Fire(false, new Vector2(-10, 0));
        Fire(false, PlayerPosition);
        Play.Wait(0);
        Assert.True(game.gameOver && game.gameOverScreen.activeSelf);
        Assert.Empty(Enemies);
        Assert.Empty(Object.FindObjectsOfType<BulletController>());
        Play.Wait(1);
        Assert.Empty(Enemies);
        Assert.False(game.player.activeSelf);
    }

    [Fact]
    public void GameOverMenuButtonGoesBackToTheMenu()
    {
        StartPlay();
        game.lives = 1;
        game.PlayerDestroyed(game.player);
        Play.Run("click Menu");
        Assert.NotNull(GameObject.Find("Play"));
        Assert.Null(GameObject.Find("GameManager"));
    }

    [Fact]
    public void HitsAfterAnEnemysDeathAreNotCounted()
    {
        StartPlay();
        var target = game.enemiesList[4][0];
        // Three shots land in the same frame; Destroy waits for the frame's end, so the dead enemy
        // still gets the third contact, yet only one kill counts.
        Fire(true, target.transform.position);
        Kill(target);
        Assert.Equal(("Score: 10", 49), (game.scoreText.text, game.enemyCount));
    }

    [Fact]
    public void ShooterRolePassesOverTheDeadToTheNearestAboveOrToNone()
    {
        StartPlay();
        var column = game.enemiesList.Select(row => row[2]).ToArray();
        Kill(column[3]);
        Kill(column[4]);
        Assert.True(column[2].isInFront && !column[1].isInFront);
        Kill(column[2]);
        Kill(column[1]);
        Kill(column[0]);
        // With the whole column gone it has no front enemy, leaving nine across the other columns.
        Assert.Equal(9, Enemies.Count(e => e.isInFront));
    }

    [Fact]
    public void BulletsPassOnlyWhatTheyAvoidAndOtherBullets()
    {
        StartPlay();
        // An enemy shot on an enemy, a player shot on the player, and two opposing shots
        // overlapping far away: none hurts anything and all four survive.
        Fire(false, game.enemiesList[4][5].transform.position);
        Fire(true, PlayerPosition);
        Fire(true, new Vector2(-10, 0));
        Fire(false, new Vector2(-10, 0));
        Play.Wait(0);
        Assert.Equal(4, Object.FindObjectsOfType<BulletController>().Length);
        Assert.Equal((3, 2), (game.lives, game.enemiesList[4][5].health));
        game.player.GetComponent<PlayerController>().SetInvincible();
        Fire(false, PlayerPosition);
        Play.Wait(0);
        Assert.Equal(4, Object.FindObjectsOfType<BulletController>().Length);
        Assert.Equal(3, game.lives);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(null)]
    public void WrongOrEmptyAnswerCostsALifeUnlessAFactorIsZero(int? wrongBy)
    {
        StartPlay();
        Play.Wait(10.1f);
        int product = game.questionNum1 * game.questionNum2, lives = game.lives;
        // "type " + (product + null) is "type ", which Run trims to "type" with an empty argument,
        // so nothing is typed.
        Play.Run("type " + (product + wrongBy));
        Play.Run("click Submit");
        // An empty answer goes free only when the product is 0; a wrong one always costs a life.
        Assert.Equal(wrongBy == null && product == 0 ? lives : lives - 1, game.lives);
        Assert.False(game.questionPanel.activeSelf);
    }

    [Fact]
    public void CountdownRunningOutCostsALifeAndTheLastOneEndsTheGame()
    {
        StartPlay();
        // About 20 s of countdown: still in the question at 19.8 s, and the timeout at 20 s takes
        // the last life and ends the game with the panel hidden.
        Play.Wait(10.1f);
        game.lives = 1;
        Play.Wait(19.8f);
        Assert.True(game.inQuestion);
        Play.Wait(0.2f);
        Assert.Equal(0, game.lives);
        Assert.True(game.gameOver && game.gameOverScreen.activeSelf && !game.questionPanel.activeSelf);
    }
}
