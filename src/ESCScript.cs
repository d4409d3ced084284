using UnityEngine;
using UnityEngine.SceneManagement;

public class ESCScript : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Any object holding this component returns to the title on Escape.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // The scene name must match a scene added to the build.
            SceneManager.LoadScene("Title");
        }
    }
}
