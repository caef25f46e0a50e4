// The host's part, in place of the Unity player: builds the scenes "Menu" and "Game" and their
// prefabs in code (art is a blank placeholder) and runs frames on typed commands.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Host shared by the console loop and the tests; AddScenes must run before any LoadScene, because
/// scenes are looked up by name in Engine.scenes.
/// </summary>
public static class Play
{
    /// <summary>
    /// One screen for the Menu, then one per input line until ReadLine returns null at end of
    /// input.
    /// </summary>
    public static void Main()
    {
        AddScenes();
        SceneManager.LoadScene("Menu");
        Console.WriteLine(Screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine(Run(line));
        }
    }

    public static void AddScenes()
    {
        // The button and the ChangeScene it calls sit on one object named "Play", which is the
        // name "click Play" looks up.
        Engine.scenes["Menu"] = () =>
        {
            var play = new GameObject("Play");
            play.AddComponent<Button>().onClick = play.AddComponent<ChangeScene>().StartGame;
        };
        // LoadScene removes every object and calls the builder again, so each load gets a fresh
        // GameManager and fresh prefabs.
        Engine.scenes["Game"] = AddGame;
    }

    private static void AddGame()
    {
        // Bullets come first, since the player and enemy prefabs refer to them; prefabs stay out
        // of the scene list, so only their clones are found, drawn or collide.
        var playerBullet = Prefab("playerBullet", new Vector2(0.2f, 0.4f));
        playerBullet.AddComponent<BulletController>();
        var enemyBullet = Prefab("enemyBullet", new Vector2(0.2f, 0.4f));
        var enemyBulletController = enemyBullet.AddComponent<BulletController>();
        enemyBulletController.direction = -1;
        enemyBulletController.tagToAvoid = "enemy";

        var gameManager = new GameObject("GameManager").AddComponent<GameManager>();
        gameManager.playerPrefab = Prefab("Player", new Vector2(1, 0.6f));
        gameManager.playerPrefab.AddComponent<PlayerController>().bullet = playerBullet;
        gameManager.playerPrefab.AddComponent<PlayerMovement>();
        gameManager.enemyPrefab = Prefab("Enemy", new Vector2(1, 0.8f));
        gameManager.enemyPrefab.AddComponent<EnemyController>().bullet = enemyBullet;
        gameManager.enemyPrefab.AddComponent<Animator>();

        gameManager.scoreText = AddText("Score", null);
        gameManager.nextQuestionText = AddText("NextQuestion", null);
        gameManager.displayLevelText = AddText("Level", null);

        // Children share the panel's inactive state through activeInHierarchy, so while it is
        // hidden none of its texts, field or Submit button show and "click Submit" fails.
        gameManager.questionPanel = new GameObject("QuestionPanel");
        gameManager.questionText = AddText("Question", gameManager.questionPanel);
        gameManager.questionTimerText = AddText("QuestionTimer", gameManager.questionPanel);
        gameManager.answerText = AddChild("Answer", gameManager.questionPanel).AddComponent<InputField>();
        gameManager.questionButton = AddChild("Submit", gameManager.questionPanel).AddComponent<Button>();
        gameManager.questionButton.onClick = gameManager.SubmitAnswer;
        gameManager.questionPanel.SetActive(false);

        gameManager.gameOverScreen = new GameObject("GameOverScreen");
        AddText("GameOver", gameManager.gameOverScreen).text = "Game Over";
        var menu = AddChild("Menu", gameManager.gameOverScreen);
        menu.AddComponent<Button>().onClick = menu.AddComponent<ChangeScene>().StartMenu;
        gameManager.gameOverScreen.SetActive(false);

        // x = -10.5 + i * 0.5 gives -10, -9.5 and -9 at y 4.5, which Map draws in columns 1 to 3
        // of row 1.
        for (int i = 1; i <= 3; i++)
        {
            AddChild("Life" + i, null).AddComponent<SpriteRenderer>().transform.position = new Vector2(-10.5f + i * 0.5f, 4.5f);
        }
    }

    // Tagged with its name; a blank sprite and a box collider.
    private static GameObject Prefab(string name, Vector2 size)
    {
        var prefab = Engine.Prefab(name);
        prefab.tag = name;
        prefab.AddComponent<SpriteRenderer>();
        prefab.AddComponent<Collider2D>().size = size;
        return prefab;
    }

    private static GameObject AddChild(string name, GameObject parent)
    {
        var child = new GameObject(name);
        child.transform.parent = parent?.transform;
        return child;
    }

    private static Text AddText(string name, GameObject parent) => AddChild(name, parent).AddComponent<Text>();

    // Runs one command and returns what the screen shows after it.
    public static string Run(string line)
    {
        // Split at the first space only, so the argument of "type" keeps any further spaces.
        string[] words = line.Trim().Split(' ', 2);
        string argument = words.Length > 1 ? words[1] : "";
        string[] keyAndSeconds = argument.Split(' ');
        KeyCode key;
        float seconds;
        // A failed parse makes the when clause false and falls to default without a frame; only
        // wait, hold and press advance time.
        switch (words[0])
        {
            case "wait" when float.TryParse(argument, CultureInfo.InvariantCulture, out seconds):
                Wait(seconds);
                break;
            case "hold" when Enum.TryParse(keyAndSeconds[0], out key) && keyAndSeconds.Length == 2 && float.TryParse(keyAndSeconds[1], CultureInfo.InvariantCulture, out seconds):
                Hold(key, seconds);
                break;
            case "press" when Enum.TryParse(argument, out key):
                Hold(key, 0);
                break;
            case "type" when ActiveField is InputField field:
                field.text += argument;
                break;
            // Calls the hooked action at once, without a frame; the first button on an active
            // object with that name wins.
            case "click" when Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.gameObject.name == argument) is Button button:
                button.onClick();
                break;
            case "show":
                return Map() + "\n" + Screen();
            default:
                return "unknown command, key or button: " + line + "\n" + Screen();
        }
        return Screen();
    }

    // Frames at 60 a second of game time; one frame at least.
    public static void Wait(float seconds)
    {
        // 0.25 s gives 15 frames and 4.5 s gives 270; 0, negatives and anything up to 1/120 s
        // round to 0 and still give one.
        for (int i = 0; i < Math.Max(1, Math.Round(seconds * 60)); i++)
        {
            Engine.Frame(1f / 60);
        }
    }

    private static void Hold(KeyCode key, float seconds)
    {
        // Down only in the first frame, since each frame ends by clearing the down set, and held
        // through the whole wait; "press" is one frame of both.
        Input.Press(key);
        Wait(seconds);
        Input.Release(key);
    }

    /// <summary>
    /// InputField.current may still point at a field inside a hidden panel; this counts that as no
    /// field, so "type" fails and Screen shows no prompt.
    /// </summary>
    private static InputField ActiveField => InputField.current?.isActiveAndEnabled == true ? InputField.current : null;

    // The UI: enabled texts, the active input field and the active buttons.
    private static string Screen()
    {
        var lines = Object.FindObjectsOfType<Text>().Where(t => t.enabled && t.text != "").Select(t => t.text).ToList();
        if (ActiveField is InputField field)
        {
            lines.Add("> " + field.text);
        }
        lines.AddRange(Object.FindObjectsOfType<Button>().Select(b => "[" + b.gameObject.name + "]"));
        return string.Join("\n", lines);
    }

    // x from -10.5 to 10.5 and y from 5 to -5, two characters a unit; each shown sprite as the
    // first letter of its object's name.
    private static string Map()
    {
        // 21 rows by 43 columns; the player clone at (0, -4.36) lands in column 21, row
        // round(18.72) = 19, drawn as P, and a later sprite overwrites an earlier one in the same
        // cell.
        var rows = Enumerable.Range(0, 21).Select(_ => Enumerable.Repeat('.', 43).ToArray()).ToArray();
        foreach (var sprite in Object.FindObjectsOfType<SpriteRenderer>().Where(s => s.enabled))
        {
            int column = (int)Math.Round((sprite.transform.position.x + 10.5f) * 2);
            int row = (int)Math.Round((5 - sprite.transform.position.y) * 2);
            if (column >= 0 && column < 43 && row >= 0 && row < 21)
            {
                rows[row][column] = sprite.gameObject.name[0];
            }
        }
        return string.Join("\n", rows.Select(r => new string(r)));
    }
}
