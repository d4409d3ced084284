/*
 * Plays each sound effect on the one shared audio source, one method per clip. PlayOneShot lets a
 * new effect sound over one that is already playing.
 */
using System.Collections;
using UnityEngine;

public class SEManeger : MonoBehaviour
{
    [SerializeField] AudioSource audioSource;
    [SerializeField] AudioClip shotP, damageE, dodon, kumori, ame, hare, himeiP, himeiE;

    public void ShotP()
    {
        audioSource.PlayOneShot(shotP);
    }

    public void DamageE()
    {
        audioSource.PlayOneShot(damageE);
    }

    public void Dodon()
    {
        audioSource.PlayOneShot(dodon);
    }

    public void Kumori()
    {
        audioSource.PlayOneShot(kumori);
    }

    public void Ame()
    {
        audioSource.PlayOneShot(ame);
    }

    public void Hare()
    {
        audioSource.PlayOneShot(hare);
    }

    /// <summary>
    /// An iterator: nothing plays until it is advanced, for example by StartCoroutine, and it ends
    /// after that one step.
    /// </summary>
    public IEnumerator HimeiP()
    {
        audioSource.PlayOneShot(himeiP);
        yield break;
    }

    public IEnumerator HimeiE()
    {
        audioSource.PlayOneShot(himeiE);
        yield break;
    }
}
