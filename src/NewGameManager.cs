/*
 * Runs one match between player and enemy: it holds both health values and the time limit, mirrors
 * them each frame into sliders, body scales and the enemy's speech text, and turns a knock-out
 * into a weather ending. Start hides the end UI and runs Starting, which keeps both sides from
 * shooting for two seconds. Update then calls the per-frame steps in a fixed order. Judgment
 * notices a health of zero, slows time to 0.2, and after a countdown starts Ending, whose branch
 * (both down, player down, enemy down) picks the cloudy, rain or sunny sequence. gamemode selects
 * texts, damage amounts and the retry scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NewGameManager : MonoBehaviour
{
    /// <summary>
    /// The values 0, 1 and 2 are handled. Any other value falls through every branch: no speech
    /// text, no super-bullet damage, no retry scene.
    /// </summary>
    [SerializeField] int gamemode;
    [SerializeField] PlayerController playerController;
    [SerializeField] EnemyController enemyController;
    [SerializeField] GameObject kahanshinP;
    [SerializeField] GameObject kahanshinE;
    [SerializeField] Slider sliderP;
    [SerializeField] Slider sliderE;
    [SerializeField] Slider sliderW;
    [SerializeField] Image pintiImage;
    [SerializeField] GameObject pintiButton;
    [SerializeField] Text timeText;
    /// <summary>
    /// Set once when that side's health reaches zero. Either flag stops the timer, and together
    /// they choose the Ending branch.
    /// </summary>
    bool judgmentP;
    bool judgmentE;
    /// <summary>
    /// Set when Ending starts, after which Judgment does nothing more.
    /// </summary>
    bool end;
    [SerializeField] Text text;
    [SerializeField] SEManeger seManeger;
    [SerializeField] Camera camera;
    [SerializeField] GameObject hukidashi;
    [SerializeField] Text hukidashiText;
    [SerializeField] GameObject hareText;
    [SerializeField] GameObject ameText;
    [SerializeField] GameObject kumoriText;
    [SerializeField] GameObject child;
    [SerializeField] Material hareMaterial, ameMaterial, kumoriMaterial;
    [SerializeField] Text endText;
    [SerializeField] GameObject endPanel;
    [SerializeField] AudioSource bgm;
    [SerializeField] AudioClip hareBGM, ameBGM;
    /// <summary>
    /// Set only at the end of the sunny ending, and it enables the S and X keys.
    /// </summary>
    bool win;
    [SerializeField] GameObject atama;
    [SerializeField] GameObject panel;
    [SerializeField] SkinnedMeshRenderer skinnedMeshRenderer;
    [SerializeField] Material smileMaterial;

    public float healthP = 100.0f;
    public float healthE = 100.0f;


    /// <summary>
    /// Seconds left. Starting adds 2 so the count-in does not eat into the limit.
    /// </summary>
    public float time = 100.0f;
    float judgmentTime = 2.0f;

    // Start is called before the first frame update
    void Start()
    {
        pintiButton.SetActive(false);
        pintiImage.color = Color.clear;
        child.SetActive(false);
        endPanel.SetActive(false);
        StartCoroutine(Starting());
    }

    IEnumerator Starting()
    {
        // 100 + 2 seconds: the display shows "100" until time drops below 100, about when "Go!"
        // appears.
        time += 2.0f;
        playerController.canShot = false;
        playerController.superShotFlag = true;
        enemyController.canShot = false;
        text.text = "Ready?";
        yield return new WaitForSeconds(2.0f);
        text.text = "Go!";
        playerController.canShot = true;
        playerController.superShotFlag = false;
        enemyController.canShot = true;
        yield return new WaitForSeconds(1.0f);
        text.text = string.Empty;
    }

    // Update is called once per frame
    void Update()
    {
        // TimeCount runs before Judgment, so a timeout that zeroes healthP is judged in the same
        // frame.
        UpdateSliders();
        HealthManager();
        PintiEffects();
        EnemyHukidashi();
        TimeCount();
        Judgment();
        ExtraKeyPush();
    }

    void UpdateSliders()
    {
        if (sliderP != null)
        {
            sliderP.value = healthP;
        }

        if (sliderE != null)
        {
            sliderE.value = healthE;
        }

        if (sliderW != null)
        {
            // The zero cases come first, so both healths at zero give 0 rather than 0/0. Otherwise
            // the value is the player's share, e.g. P 60 and E 20 give 0.75.
            if(healthP <= 0)
            {
                sliderW.value = 0.0f;
            }
            else if(healthE <= 0)
            {
                sliderW.value = 1.0f;
            }
            else if(healthP > 0)
            {
                sliderW.value = healthP / (healthP + healthE);
            }
        }
    }

    void HealthManager()
    {
        if(healthP <= 0)
        {
            healthP = 0;
        }
        // Health 100 gives scale (1, 2, 1) and health 0 gives (0.5, 0, 0.5), so the lower body
        // flattens as health falls.
        kahanshinP.transform.localScale = new Vector3(healthP * 0.005f + 0.5f, healthP * 0.02f, healthP * 0.005f + 0.5f);


        if (healthE <= 0)
        {
            healthE = 0;
        }
        kahanshinE.transform.localScale = new Vector3(healthE * 0.005f + 0.5f, healthE * 0.02f, healthE * 0.005f + 0.5f);
    }

    public void DamageP(float point)
    {
        healthP -= point;
    }

    public void DamegeE(float point)
    {
        // A point of 0 marks a super bullet: the method calls itself with 50, 30 or 20 for modes
        // 0, 1 and 2.
        if(point != 0)
        {
            healthE -= point;
        }
        else
        {
            if(gamemode == 0)
            {
                DamegeE(50);
            }
            else if(gamemode == 1)
            {
                DamegeE(30);
            }
            else if(gamemode == 2)
            {
                DamegeE(20);
            }
        }
    }

    /// <summary>
    /// An enemy shot costs 5 health in modes 0 and 1 and nothing in mode 2.
    /// </summary>
    public void ShotE()
    {
        if (gamemode == 0)
        {
            DamegeE(5);
        }
        else if (gamemode == 1)
        {
            DamegeE(5);
        }
    }

    public bool isMoreHealthE()
    {
        // Strictly greater, so with equal health the enemy's cooldown runs at the slower rate.
        if(healthE > healthP)
        {
            return true;
        }
        return false;
    }

    void PintiEffects()
    {
        if (pintiButton != null && pintiImage != null)
        {
            // Flashes red while player health is in (0, 20] and the previous flash has faded to
            // red ≤ 0.2. That threshold re-arms the flash, so at health 15 a red value of 0.5 is
            // left to fade instead of being reset.
            if (healthP <= 20.0f && healthP > 0 && healthE > 0 && pintiImage.color.r <= 0.2f)
            {
                pintiButton.SetActive(true);
                pintiImage.color = new Color(0.5f, 0, 0, 0.5f);
            }
            else if (healthP > 10.0f)
            {
                // Lerp by a fraction of deltaTime gives an exponential fade. Above 10 health it
                // fades at half the speed used at 10 or below.
                pintiImage.color = Color.Lerp(pintiImage.color, Color.clear, Time.deltaTime / 2.0f);
            }
            else
            {
                pintiImage.color = Color.Lerp(pintiImage.color, Color.clear, Time.deltaTime);
            }
        }
    }

    private void DebugScripts()
    {
        if (Input.GetKeyDown(KeyCode.Q))
        {
            healthP -= 80;
        }

        if (Input.GetKeyDown(KeyCode.W))
        {
            healthE -= 25;
        }

        if (Input.GetKeyDown(KeyCode.E))
        {
            healthP = 0;
            healthE = 0;
        }

        if (Input.GetKeyDown(KeyCode.T))
        {
            time -= 95.0f;
        }
    }

    private void EnemyHukidashi()
    {
        // The first band whose upper bound healthE does not exceed picks the text. Above 100 no
        // band matches and the text is left unchanged.
        if(gamemode == 0)
        {
            if (healthE <= 0)
            {
                hukidashiText.text = "やられた...";
            }
            else if (healthE <= 25.0f)
            {
                hukidashiText.text = "きょうのえんそく\nいやだ！";
            }
            else if (healthE <= 50.0f)
            {
                hukidashiText.text = "えんそく\nいきたくない...";
            }
            else if (healthE <= 75.0f)
            {
                hukidashiText.text = "あつい...\nそとにでたくない...";
            }
            else if (healthE <= 100.0f)
            {
                hukidashiText.text = "あめを...\nふらせて...やる";
            }
        }
        else if (gamemode == 1)
        {
            if (healthE <= 0)
            {
                hukidashiText.text = "くそう...";
            }
            else if (healthE <= 25.0f)
            {
                hukidashiText.text = "きょうのうんどうかい\nいやだ！";
            }
            else if (healthE <= 50.0f)
            {
                hukidashiText.text = "またビリに\nなりたくない...";
            }
            else if (healthE <= 75.0f)
            {
                hukidashiText.text = "ときょうそう...\nはしりたくない...";
            }
            else if (healthE <= 100.0f)
            {
                hukidashiText.text = "あめを...\nふらせて...やる";
            }
        }
        else if (gamemode == 2)
        {
            if (healthE <= 0)
            {
                hukidashiText.text = "やられた...";
            }
            else if (healthE <= 25.0f)
            {
                hukidashiText.text = "がっこうに\nいかせるんだ！";
            }
            else if (healthE <= 50.0f)
            {
                hukidashiText.text = "がっこうは\nたいせつだ!!";
            }
            else if (healthE <= 75.0f)
            {
                hukidashiText.text = "やすませては\nいけない!!";
            }
            else if (healthE <= 100.0f)
            {
                hukidashiText.text = "がんばって\nはらすぞ!!";
            }
        }
    }

    void TimeCount()
    {
        // The clock stops as soon as either side has been judged.
        if ((judgmentP == true || judgmentE == true) == false)
        {
            time -= Time.deltaTime;
            // Running out of time counts as a player loss by zeroing healthP.
            if (time <= 0)
            {
                time = 0;
                healthP = 0;
            }

            if (timeText != null)
            {
                if (time < 100)
                {
                    // The cast truncates, so 99.7 shows as 99.
                    timeText.text = "タイムリミット\n" + ((int)(time)).ToString();
                }
                else
                {
                    timeText.text = "タイムリミット\n" + "100";
                }
            }
        }
    }

    void ExtraKeyPush()
    {
        if (Input.GetKeyDown(KeyCode.R))
        {
            // timeScale is set back to 1 first, since Judgment may have left it at 0.2.
            Time.timeScale = 1;
            if (gamemode == 0)
            {
                SceneManager.LoadScene("Ensoku");
            }
            else if (gamemode == 1)
            {
                SceneManager.LoadScene("Undokai");
            }
            else if (gamemode == 2)
            {
                SceneManager.LoadScene("Taifu");
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Time.timeScale = 1;
            SceneManager.LoadScene("Title");
        }

        // Only after a sunny ending in mode 0.
        if (Input.GetKeyDown(KeyCode.S) && win == true && gamemode == 0)
        {
            SceneManager.LoadScene("Undokai");
        }

        // While X is held the camera moves to the atama object and the UI is hidden. On every
        // other frame after a mode-2 win, the else branch puts the camera and UI back.
        if (Input.GetKey(KeyCode.X) && win == true && gamemode == 2)
        {
            var AP = atama.transform.position;
            camera.transform.position = new Vector3(AP.x, AP.y, -1);
            panel.SetActive(false);
            sliderP.gameObject.SetActive(false);
            sliderE.gameObject.SetActive(false);
            sliderW.gameObject.SetActive(false);
            timeText.gameObject.SetActive(false);
            text.gameObject.SetActive(false);
            endPanel.SetActive(false);
            endText.gameObject.SetActive(false);
            child.SetActive(false);
            pintiButton.SetActive(false);
            hareText.SetActive(false);
        }
        else if (win == true && gamemode == 2)
        {
            camera.transform.position = new Vector3(0, -6f, 3);
            panel.SetActive(true);
            sliderP.gameObject.SetActive(true);
            sliderE.gameObject.SetActive(true);
            sliderW.gameObject.SetActive(true);
            timeText.gameObject.SetActive(true);
            text.gameObject.SetActive(true);
            endPanel.SetActive(true);
            endText.gameObject.SetActive(true);
            child.SetActive(true);
            hareText.SetActive(true);
        }
    }

    void Judgment()
    {
        if (end == false)
        {
            // Each side is judged once. Both can fall in the same frame, which leads to the cloudy
            // ending. A second knock-out later restarts the two-second countdown.
            if (healthP <= 0 && judgmentP == false)
            {
                Time.timeScale = 0.2f;
                playerController.Drop();
                StartCoroutine(seManeger.HimeiP());
                judgmentTime = 2.0f;
                judgmentP = true;
                playerController.canShot = false;
                enemyController.canShot = false;
            }

            if (healthE <= 0 && judgmentE == false)
            {
                Time.timeScale = 0.2f;
                enemyController.Drop();
                StartCoroutine(seManeger.HimeiE());
                judgmentTime = 2.0f;
                judgmentE = true;
                playerController.canShot = false;
                enemyController.canShot = false;
            }

            if (judgmentP == true || judgmentE == true)
            {
                // deltaTime is scaled, so at timeScale 0.2 the two seconds last about ten real
                // seconds.
                judgmentTime -= Time.deltaTime;
                bgm.pitch = 0.2f;
            }

            // judgmentTime only falls after a judgment, so this fires only after one. end keeps
            // Ending from starting twice.
            if (judgmentTime <= 0)
            {
                Time.timeScale = 1;
                StartCoroutine(Ending());
                end = true;
            }
        }
    }

    IEnumerator Ending()
    {
        // Waits one frame before changing the text.
        yield return null;
        text.text = "きょうのてんきは";
        bgm.Stop();
        bgm.pitch = 1.0f;
        seManeger.Dodon();
        yield return new WaitForSeconds(1.0f);
        // Both down gives the cloudy ending, then player down gives rain, then enemy down gives
        // sunny.
        if (judgmentP == true && judgmentE == true)
        {   
            seManeger.Kumori();
            kumoriText.SetActive(true);
            hukidashi.SetActive(false);
            yield return new WaitForSeconds(2.0f);
            child.SetActive(true);
            if(gamemode == 0)
            {
                child.GetComponentInChildren<Text>().text = "きょうのえんそく\nだいじょうぶかな";
            }
            else if(gamemode == 1)
            {
                child.GetComponentInChildren<Text>().text = "うんどうかい\nだいじょうぶかなぁ";
            }
            else if(gamemode == 2)
            {
                child.GetComponentInChildren<Text>().text = "がっこう\nいかなくちゃ";
            }
            yield return new WaitForSeconds(1.0f);
            endPanel.SetActive(true);
            endText.text = "ESPキー:タイトル\nRキー:リトライ\nヒント:せんとうちゅうにXキーでひっさつわざがうてるよ";
        }
        else if (judgmentP == true)
        {   
            seManeger.Ame();
            ameText.SetActive(true);
            hukidashi.SetActive(false);
            yield return new WaitForSeconds(1.0f);
            camera.GetComponent<Skybox>().material = ameMaterial;
            bgm.volume = 0;
            bgm.clip = ameBGM;
            bgm.Play();
            // 50 steps of 0.1 s fade in over about 5 s. Exposure rises from 0.02 to 1 and the rain
            // BGM volume only reaches 0.01.
            for (int i = 1; i < 51; i++)
            {
                ameMaterial.SetFloat("_Exposure", i / 50.0f);
                bgm.volume = i / 50.0f * 0.01f;
                yield return new WaitForSeconds(0.1f);
            }
            child.SetActive(true);
            if (gamemode == 0)
            {
                child.GetComponentInChildren<Text>().text = "きょうのえんそく\nちゅうしかな";
            }
            else if (gamemode == 1)
            {
                child.GetComponentInChildren<Text>().text = "うんどうかいは\nちゅうしかな";
            }
            else if (gamemode == 2)
            {
                child.GetComponentInChildren<Text>().text = "きょうはがっこう\nいかなくちゃ";
            }
            yield return new WaitForSeconds(1.0f);
            endPanel.SetActive(true);
            endText.text = "ESPキー:タイトル\nRキー:リトライ\nヒント:せんとうちゅうにXキーでひっさつわざがうてるよ";
        }
        else if (judgmentE == true)
        {
            // The same camera position that ExtraKeyPush restores when X is released.
            camera.transform.position = new Vector3(0, -6f, 3);
            camera.transform.rotation = Quaternion.Euler(0, 180, 0);
            seManeger.Hare();
            hareText.SetActive(true);
            hukidashi.SetActive(false);
            yield return new WaitForSeconds(1.0f);
            if (skinnedMeshRenderer != null)
            {
                // The materials array is edited and assigned back. Index 3 requires at least four
                // materials on the renderer.
                Material[] materials = skinnedMeshRenderer.materials;
                materials[3] = smileMaterial;
                skinnedMeshRenderer.materials = materials;
                Debug.Log(skinnedMeshRenderer.materials[3]);
            }
            camera.GetComponent<Skybox>().material = hareMaterial;
            bgm.volume = 0;
            bgm.clip = hareBGM;
            bgm.Play();
            // Same 5 s fade as the rain ending, but the BGM volume rises to full.
            for (int i = 1; i < 51; i++)
            {
                hareMaterial.SetFloat("_Exposure", i / 50.0f);
                bgm.volume = i / 50.0f * 1.0f;
                yield return new WaitForSeconds(0.1f);
            }
            child.SetActive(true);
            if(gamemode == 0)
            {
                child.GetComponentInChildren<Text>().text = "きょうはたのしい\nえんそくだぁ";
            }
            else if(gamemode == 1)
            {
                child.GetComponentInChildren<Text>().text = "きょうはたのしい\nうんどうかいだぁ";
            }
            else if(gamemode == 2)
            {
                child.GetComponentInChildren<Text>().text = "きょうはがっこう\nおやすみだぁ";
            }
            yield return new WaitForSeconds(1.0f);
            string addText = string.Empty;
            if(gamemode == 0)
            {
                addText = "Sキー:うんどうかいへん...";
            }
            else if(gamemode == 1)
            {
                addText = "タイトルがめんで↑キーをおしつづけると...";
            }
            else if(gamemode == 2)
            {
                addText = "このがめんでXキーをおしつづけると...";
            }
            endPanel.SetActive(true);
            endText.text = "ESPキー:タイトル\nRキー:リトライ\n" + addText;
            // Set last, so the S and X keys work only after the whole sequence has played.
            win = true;
        }
    }
}
