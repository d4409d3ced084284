using UnityEngine;

/// <summary>
/// Hides the object by zeroing its scale from Atama() and keeps it active.
/// </summary>
public class AtamaScript : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Atama()
    {
        // Zero on every axis hides the object, but it stays active and its colliders remain.
        transform.localScale = new Vector3(0, 0, 0);
    }
}
