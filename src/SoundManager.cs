/*
 * Plays sound effects as one-shots on the object's AudioSource, picking clips from clipSE by
 * index, and keeps the object alive across scene loads.
 */
using UnityEngine;

public class SoundManager : SingletonMonoBehaviour<SoundManager>
{
    // 0～6 は番号で呼ばれる効果音
    public enum SEName
    {
        /// <summary>
        /// The later names count up from 7, so ITEM is 13 and clipSE needs at least 14 clips.
        /// </summary>
        WALK = 7,
        DASH,
        TURN,
        COL,
        WARP2,
        MARKER,
        ITEM,
    }

    public AudioClip[] clipSE;
    AudioSource audioSource;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        audioSource = GetComponent<AudioSource>();
    }

    public void PlaySE(int no)
    {
        audioSource.PlayOneShot(clipSE[no]);
    }

    public void PlaySE(SEName se)
    {
        PlaySE((int)se);
    }
}
