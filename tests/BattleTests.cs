/*
 * Plays the three battle scenes through Load, Run and Press and checks the rules the game scripts
 * keep. These cover the countdown, the rain doll's and wind chime's motion and shots, the damage
 * from each bullet, the HUD, the pinch warning, the speech bubble, the slow-motion judgment, the
 * weather endings, and the retry, title and unlocked keys. Objects are reached through the
 * manager's fields, read by name with Field. Sounds are counted in Output, and whether a thing is
 * shown is read from its active flag. Time.timeScale and Battle.Huulin are static, so they outlive
 * any one scene.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

public class BattleTests
{
    /// <summary>
    /// Every expected end text opens with Keys. Hint ends it whenever the player is out; after a
    /// win, a line that differs by scene ends it instead.
    /// </summary>
    const string Keys = "ESPキー:タイトル\nRキー:リトライ\n", Hint = "ヒント:せんとうちゅうにXキーでひっさつわざがうてるよ";

    static PlayerController Player(NewGameManager manager) => Field<PlayerController>(manager, "playerController");
    static EnemyController Enemy(NewGameManager manager) => Field<EnemyController>(manager, "enemyController");
    static string Text(NewGameManager manager, string name) => Field<Text>(manager, name).text;
    /// <summary>
    /// Counts how often "♪ " + sound appears in Output, since Split gives one more piece than there
    /// are matches. It matches by prefix, so Count("hare") also counts a logged "♪ hareBGM".
    /// </summary>
    static int Count(string sound) => Output.Split("♪ " + sound).Length - 1;

    /// <summary>
    /// Each name must be a manager field holding a GameObject or a Component; a component is judged
    /// by its object's active flag.
    /// </summary>
    static bool[] Shown(NewGameManager manager, params string[] names) =>
        names.Select(name => Field<object>(manager, name)).Select(o => (o as GameObject ?? ((Component)o).gameObject).activeSelf).ToArray();

    // Brings a prefab of the player's doll or the rain doll into the scene, where the physics meets it with the target.
    static void Hit(Component shooter, string prefab, Component target)
    {
        // The clone keeps the prefab's tag and is active. Placed on the target, it is at distance
        // 0, below any sum of radii, so the trigger meets on the next physics step that the run
        // covers.
        Object.Instantiate(Field<GameObject>(shooter, prefab)).transform.position = target.transform.position;
        Run(0.02f);
    }

    [Fact]
    public void BattleStartsWithReadyThenGo()
    {
        NewGameManager manager = Load("Ensoku");
        // Space and X go in while Ready? shows, but no shot is heard, because both shots need
        // canShot.
        Run(0.02f, KeyCode.Space);
        Press(KeyCode.X);
        Assert.Equal("Ready?", Text(manager, "text"));
        Assert.Equal(new bool[3], Shown(manager, "pintiButton", "child", "endPanel"));
        Assert.Equal(0, Field<Image>(manager, "pintiImage").color.a);
        Assert.Equal(101.96f, manager.time, 3);
        Assert.Equal((false, true, false), (Player(manager).canShot, Player(manager).superShotFlag, Enemy(manager).canShot));
        Assert.Equal(0, Count("shot"));
        // Two more seconds bring Go!: both sides may shoot and superShotFlag reads false again. A
        // second after that, the text clears.
        Run(2.0f);
        Assert.Equal("Go!", Text(manager, "text"));
        Assert.Equal((true, false, true), (Player(manager).canShot, Player(manager).superShotFlag, Enemy(manager).canShot));
        Run(1.0f);
        Assert.Equal(string.Empty, Text(manager, "text"));
    }

    [Theory]
    [InlineData("Ensoku", 95)]
    [InlineData("Taifu", 100)]
    public void RainDollSwingsWandersAndShoots(string scene, float healthAfterShot)
    {
        NewGameManager manager = Load(scene);
        Transform enemy = Enemy(manager).transform;
        bool left = false, right = false;
        // 140 frames of 0.02 s make 2.8 s, still before the first shot at 3 s. Over them, the doll
        // must have been both left of the axis tilted one way and right of it tilted the other.
        for (int frame = 0; frame < 140; frame++)
        {
            Run(0.02f);
            // On its plane at depth 5, L from the axis.
            float L = Field<float>(Enemy(manager), "L");
            Assert.InRange(L, 4.5f, 11.5f);
            Assert.Equal(L, new Vector3(enemy.position.x, enemy.position.y, 0).magnitude, 1e-4f);
            Assert.Equal(5, enemy.position.z);
            left |= enemy.position.x < -0.5f && enemy.rotation.z < 0;
            right |= enemy.position.x > 0.5f && enemy.rotation.z > 0;
        }
        Assert.True(left && right);
        // Health even: the cooldown of 1 s runs at a third, so the first shot comes at 3 s.
        Assert.Equal(0, Count("shot"));
        // 2.8 + 0.24 = 3.04 s passes the first shot. healthAfterShot is the doll's health in that
        // scene once the shot has gone off.
        Run(0.24f);
        Assert.Equal((1, healthAfterShot), (Count("shot"), manager.healthE));
        // Its health above the player's: the next cooldown (3 to 4 s) runs at full speed.
        manager.healthP = 50;
        // 2.9 s is under the shortest cooldown of 3 s, so there is no second shot yet; 2.9 + 1.2 =
        // 4.1 s passes the longest, 4 s.
        Run(2.9f);
        Assert.Equal(1, Count("shot"));
        Run(1.2f);
        Assert.Equal(2, Count("shot"));
    }

    [Fact]
    public void RainDollShootsBackwardsAtThePlayer()
    {
        NewGameManager manager = Load("Ensoku");
        Run(2.9f);
        // Waits frame by frame, for at most 2 s more, until the rain doll's first shot is heard.
        for (int frame = 0; frame < 100 && Count("shot") == 0; frame++)
        {
            Run(0.02f);
        }
        // The player is put 2 behind and 1 above the doll. The test expects that shot to reach it
        // there, and 100 - 10 = 90 means exactly one hit.
        Player(manager).transform.position = Enemy(manager).transform.position + new Vector3(0, 1, -2);
        Run(0.3f);
        Assert.Equal(90, manager.healthP);
    }

    [Fact]
    public void PlayerShootsSuperOnceAndDrops()
    {
        NewGameManager manager = Load("Ensoku");
        PlayerController player = Player(manager);
        Run(2.1f);
        // Space, then X twice, each in its own run with the player moved back beside the doll. The
        // second X finds superShotFlag set, so there are two shots and two hits: 100 - 10 - 50 =
        // 40.
        foreach (KeyCode key in new[] { KeyCode.Space, KeyCode.X, KeyCode.X })
        {
            player.transform.position = Enemy(manager).transform.position + new Vector3(0, -1, -1.2f);
            Press(key);
            Run(0.1f);
        }
        Assert.Equal((2, 2, 40), (Count("shot"), Count("damage"), manager.healthE));
        Assert.True(player.superShotFlag);

        Hit(Enemy(manager), "bullet", player);
        Assert.Equal(90, manager.healthP);
        float y = player.transform.position.y;
        // Drop turns gravity on, so 0.1 s later the body is lower.
        player.Drop();
        Run(0.1f);
        Assert.True(player.transform.position.y < y);
    }

    [Theory]
    [InlineData("Ensoku", 50)]
    [InlineData("Undokai", 30)]
    [InlineData("Taifu", 20)]
    public void HitsOnTheRainDoll(string scene, float superDamage)
    {
        NewGameManager manager = Load(scene);
        Run(0.1f);
        // A bullet takes 10, and the super bullet takes the scene's superDamage of 50, 30 or 20.
        // The doll's own bullet adds a third damage sound but leaves its health unchanged.
        Hit(Player(manager), "bullet", Enemy(manager));
        Assert.Equal(90, manager.healthE);
        Hit(Player(manager), "superBullet", Enemy(manager));
        Hit(Enemy(manager), "bullet", Enemy(manager));
        Assert.Equal((90 - superDamage, 3), (manager.healthE, Count("damage")));
    }

    [Fact]
    public void HudShowsHealthAndTime()
    {
        NewGameManager manager = Load("Ensoku");
        Slider P = Field<Slider>(manager, "sliderP"), E = Field<Slider>(manager, "sliderE"), W = Field<Slider>(manager, "sliderW");
        Run(0.02f);
        Assert.Equal("タイムリミット\n100", Text(manager, "timeText"));
        (manager.healthP, manager.healthE, manager.time) = (30, 60, 50.5f);
        Run(0.02f);
        Assert.Equal((30, 60, "タイムリミット\n50"), (P.value, E.value, Text(manager, "timeText")));
        Assert.Equal(30.0f / 90, W.value, 4);
        Vector3 scale = Field<GameObject>(manager, "kahanshinP").transform.localScale;
        Assert.Equal((0.65f, 0.6f, 0.65f), (scale.x, (float)System.Math.Round(scale.y, 4), scale.z));
        // Health below 0 is clamped to 0, so E reads 0 and W reads 30 / 30 = 1.
        manager.healthE = -10;
        Run(0.02f);
        Assert.Equal((0, 0, 1), (manager.healthE, E.value, W.value));

        manager = Load("Ensoku");
        Run(0.02f);
        // A time of 0.01 runs out within the second: the time stops at 0, and both the player's
        // health and W go to 0.
        manager.time = 0.01f;
        Run(1.0f);
        Assert.Equal((0, 0, 0), (manager.time, manager.healthP, Field<Slider>(manager, "sliderW").value));
        Assert.Equal("タイムリミット\n0", Text(manager, "timeText"));
    }

    [Fact]
    public void PinchFlashesAgainOnceFaded()
    {
        NewGameManager manager = Load("Ensoku");
        Image pinti = Field<Image>(manager, "pintiImage");
        // At 30 health the pinch warning stays off, and at 20 it turns on, half-transparent dark
        // red. Over the next 4 s its alpha must fall to 0.21 or below and then rise again.
        manager.healthP = 30;
        Run(0.5f);
        Assert.False(Shown(manager, "pintiButton")[0]);
        manager.healthP = 20;
        Run(0.02f);
        Assert.True(Shown(manager, "pintiButton")[0]);
        Assert.Equal((0.5f, 0, 0, 0.5f), (pinti.color.r, pinti.color.g, pinti.color.b, pinti.color.a));
        float least = 1;
        for (int frame = 0; frame < 200; frame++)
        {
            Run(0.02f);
            least = System.Math.Min(least, pinti.color.a);
        }
        Assert.InRange(least, 0.0f, 0.21f);
        Assert.True(pinti.color.a > least);
    }

    [Theory]
    [InlineData("Ensoku", "あめを...\nふらせて...やる", "あつい...\nそとにでたくない...", "えんそく\nいきたくない...", "きょうのえんそく\nいやだ！", "やられた...")]
    [InlineData("Undokai", "あめを...\nふらせて...やる", "ときょうそう...\nはしりたくない...", "またビリに\nなりたくない...", "きょうのうんどうかい\nいやだ！", "くそう...")]
    [InlineData("Taifu", "がんばって\nはらすぞ!!", "やすませては\nいけない!!", "がっこうは\nたいせつだ!!", "がっこうに\nいかせるんだ！", "やられた...")]
    public void BubbleSaysTheLineForModeAndHealth(string scene, params string[] lines)
    {
        NewGameManager manager = Load(scene);
        // healthE of 100, 75, 50, 25 and 0 picks lines[0] to lines[4] in turn.
        for (int band = 0; band < lines.Length; band++)
        {
            manager.healthE = 100 - band * 25;
            Run(0.02f);
            Assert.Equal(lines[band], Text(manager, "hukidashiText"));
        }
    }

    [Fact]
    public void JudgmentSlowsTimeThenEnds()
    {
        NewGameManager manager = Load("Ensoku");
        EnemyController enemy = Enemy(manager);
        Run(2.1f);
        // Once the doll is out, time and music pitch go to 0.2, its scream plays once, it falls as
        // a trigger and neither side can shoot. Between 9.9 and 10.1 s later the dodon sound plays
        // and time returns to full speed.
        manager.healthE = 0;
        Run(0.02f);
        Assert.Equal((0.2f, 0.2f, 1), (Time.timeScale, Field<AudioSource>(manager, "bgm").pitch, Count("himeiE")));
        Assert.Equal((true, true), (enemy.GetComponent<Rigidbody>().useGravity, enemy.GetComponent<CapsuleCollider>().isTrigger));
        Assert.False(Player(manager).canShot || enemy.canShot);
        float y = enemy.transform.position.y;
        Run(9.9f);
        Assert.True(enemy.transform.position.y < y);
        Assert.Equal((0.2f, 0), (Time.timeScale, Count("dodon")));
        Run(0.2f);
        Assert.Equal((1, 1), (Time.timeScale, Count("dodon")));
    }

    [Theory]
    [InlineData("Ensoku", true, true, "kumori", "きょうのえんそく\nだいじょうぶかな", Hint)]
    [InlineData("Undokai", true, false, "ame", "うんどうかいは\nちゅうしかな", Hint)]
    [InlineData("Ensoku", false, true, "hare", "きょうはたのしい\nえんそくだぁ", "Sキー:うんどうかいへん...")]
    [InlineData("Undokai", false, true, "hare", "きょうはたのしい\nうんどうかいだぁ", "タイトルがめんで↑キーをおしつづけると...")]
    [InlineData("Taifu", false, true, "hare", "きょうはがっこう\nおやすみだぁ", "このがめんでXキーをおしつづけると...")]
    public void EndingsShowTheLosersWeather(string scene, bool playerOut, bool rainDollOut, string weather, string childLine, string lastLine)
    {
        NewGameManager manager = Load(scene);
        Run(2.1f);
        (manager.healthP, manager.healthE) = (playerOut ? 0 : 100, rainDollOut ? 0 : 100);
        // 11 s in, the weather is announced with its sound and label; 10 s more bring the child's
        // line and the end text.
        Run(11.0f);
        Assert.Equal(("きょうのてんきは", 1), (Text(manager, "text"), Count(weather)));
        Assert.Equal(new[] { true, false, false }, Shown(manager, weather + "Text", "hukidashi", "endPanel"));
        Run(10.0f);
        Assert.Equal(childLine, Field<GameObject>(manager, "child").GetComponentInChildren<Text>().text);
        Assert.Equal(Keys + lastLine, Text(manager, "endText"));
        Assert.Equal(new[] { true, true }, Shown(manager, "child", "endPanel"));
        if (weather != "kumori")
        {
            Material sky = Field<Material>(manager, weather + "Material");
            AudioSource bgm = Field<AudioSource>(manager, "bgm");
            Assert.Same(sky, Field<Camera>(manager, "camera").GetComponent<Skybox>().material);
            Assert.Same(Field<AudioClip>(manager, weather + "BGM"), bgm.clip);
            Assert.Equal((1, weather == "hare" ? 1 : 0.01f), (sky.GetFloat("_Exposure"), (float)System.Math.Round(bgm.volume, 4)));
        }
        // In the hare ending the camera stands at (0, -6, 3) looking toward -z, and the face slot,
        // 3 in Layout's material list, holds the smile material.
        if (weather == "hare")
        {
            Transform camera = Field<Camera>(manager, "camera").transform;
            Assert.Equal(("(0.0, -6.0, 3.0)", -1.0f), (camera.position.ToString(), (float)System.Math.Round(camera.forward.z, 4)));
            Assert.Same(Field<Material>(manager, "smileMaterial"), Field<SkinnedMeshRenderer>(manager, "skinnedMeshRenderer").materials[3]);
        }
    }

    [Fact]
    public void KeysRetryAndLeave()
    {
        foreach (string scene in Battle.Scenes)
        {
            // In each scene, once the player is out, R reloads that same scene with time at full
            // speed.
            Load(scene).healthP = 0;
            Run(0.1f);
            Press(KeyCode.R);
            Assert.Equal((scene, 1.0f), (Loaded, Time.timeScale));
        }
        Load("Ensoku");
        // timeScale is static, so it is set by hand here to see that Escape, which loads Title,
        // restores full speed. Title is not in Battle.Scenes, so the terminal host would end
        // there.
        Time.timeScale = 0.2f;
        Press(KeyCode.Escape);
        Assert.Equal(("Title", 1.0f), (Loaded, Time.timeScale));
    }

    [Fact]
    public void WinUnlocksExtraKeys()
    {
        NewGameManager manager = Load("Ensoku");
        // S does nothing before a win. 20 s after the doll is out, S loads Undokai, the entry
        // after Ensoku in Battle.Scenes.
        Press(KeyCode.S);
        Assert.Null(Loaded);
        manager.healthE = 0;
        Run(20.0f);
        Press(KeyCode.S);
        Assert.Equal("Undokai", Loaded);

        manager = Load("Taifu");
        string[] ui = { "panel", "sliderP", "sliderW", "timeText", "text", "endPanel", "endText", "child", "hareText" };
        Transform camera = Field<Camera>(manager, "camera").transform;
        Vector3 atama = Field<GameObject>(manager, "atama").transform.position;
        manager.healthE = 0;
        Run(20.0f);
        // Running 0.2 s with X moves the camera to the head's x and y at z -1, which is (0, -5.8,
        // -1) with Layout's head, and hides every listed UI object. One frame without X puts the
        // camera and the UI back.
        Run(0.2f, KeyCode.X);
        Assert.Equal(new Vector3(atama.x, atama.y, -1).ToString(), camera.position.ToString());
        Assert.DoesNotContain(true, Shown(manager, ui));
        Run(0.02f);
        Assert.Equal("(0.0, -6.0, 3.0)", camera.position.ToString());
        Assert.DoesNotContain(false, Shown(manager, ui));
    }

    [Fact]
    public void WindChimeSwingsTakesHitsRestartsAndDrops()
    {
        NewGameManager manager = Load("Ensoku");
        Transform huulin = Battle.Huulin.transform;
        Run(0.02f);
        Vector3 start = huulin.position;
        bool left = false, right = false;
        // 120 frames make 2.4 s. The chime swings to both sides while its height and depth stay
        // put.
        for (int frame = 0; frame < 120; frame++)
        {
            Run(0.02f);
            left |= huulin.position.x < -0.5f;
            right |= huulin.position.x > 0.5f;
            Assert.Equal((start.y, start.z), (huulin.position.y, huulin.position.z));
        }
        Assert.True(left && right);
        Assert.Equal(0, Count("shot"));
        Hit(Player(manager), "bullet", huulin);
        Assert.Equal(90, manager.healthE);
        // Hits on the chime count against the doll's health: 10 for the bullet and 50 for the
        // super bullet in Ensoku, so 100 - 10 - 50 = 40.
        Hit(Player(manager), "superBullet", huulin);
        Assert.Equal((40, 2), (manager.healthE, Count("damage")));

        // ReStart puts the chime back at its first position even with canMove off, and 0.2 s later
        // it moves again. Drop makes it fall and plays the rain doll's scream once.
        Battle.Huulin.canMove = false;
        Battle.Huulin.ReStart();
        Assert.Equal(start.ToString(), huulin.position.ToString());
        Run(0.2f);
        Assert.NotEqual(start.ToString(), huulin.position.ToString());
        Battle.Huulin.Drop();
        Run(0.2f);
        Assert.Equal((true, 1), (huulin.position.y < start.y, Count("himeiE")));
    }

    [Fact]
    public void RainDollRestartsAtTwentyDegrees()
    {
        EnemyController enemy = Enemy(Load("Ensoku"));
        Run(1.0f);
        enemy.canMove = false;
        enemy.ReStart();
        // π / 9 is 20°, so ReStart sets the doll on its circle of radius L, at depth 5, 20° from
        // straight down. That is x = 0.342 L and y = -0.940 L, and the doll may move again.
        float L = Field<float>(enemy, "L"), theta = Mathf.PI / 9;
        Assert.Equal(new Vector3(Mathf.Sin(theta) * L, -Mathf.Cos(theta) * L, 5).ToString(), enemy.transform.position.ToString());
        Assert.True(enemy.canMove);
    }
}
