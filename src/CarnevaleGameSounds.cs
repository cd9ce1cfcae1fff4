/*
 * Holds the music and effect clips and gives each effect its own method that passes its clip to
 * the inherited PlaySound. All music goes through one AudioSource: Start plays the intro clip
 * once, waits until it stops and then loops the game clip. Music_On and Music_Off only set a
 * target volume, which Update eases toward every frame. CarnevaleGame swaps musicSource.clip
 * directly for the fail and win music.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CarnevaleGameSounds : OGSounds
{
    public AudioSource musicSource;
    public AudioClip gameMusicIntro;
    public AudioClip gameMusicLoop;
    public AudioClip failMusic;
    public AudioClip winMusic;
    /// <summary>
    /// Target for Update's volume easing: 0.25 when on, 0 when off.
    /// </summary>
    float targetMusicVolume;

    public AudioClip buttonSound;
    public AudioClip beginSound;
    public AudioClip missionCompleteSound;
    public AudioClip collectedLanternSound;
    public AudioClip hitFloatSound;
    public AudioClip hitFloatCowDragon;
    public AudioClip hitFloatSpottedHorse;
    public AudioClip hitFloatOwl;
    public AudioClip betweenFlagsSound;
    public AudioClip missedFlagsSound;
    public AudioClip ginaBouncingSound;
    public AudioClip fireworksSound;

    public void Play_ButtonPress()
    {
        PlaySound(buttonSound);
    }

    public void Play_Begin()
    {
        PlaySound(beginSound);
    }

    public void Play_MissionComplete()
    {
        PlaySound(missionCompleteSound);
    }

    public void Play_CollectedLantern()
    {
        PlaySound(collectedLanternSound);
    }

    public void Play_HitFloat()
    {
        PlaySound(hitFloatSound);
    }

    public void Play_HitFloatCowDragon()
    {
        PlaySound(hitFloatCowDragon);
    }

    public void Play_HitFloatSpottedHorse()
    {
        PlaySound(hitFloatSpottedHorse);
    }

    public void Play_HitFloatOwl()
    {
        PlaySound(hitFloatOwl);
    }

    public void Play_BetweenFlags()
    {
        PlaySound(betweenFlagsSound);
    }

    public void Play_MissedFlags()
    {
        PlaySound(missedFlagsSound);
    }

    public void Play_GinaBouncing()
    {
        PlaySound(ginaBouncingSound);
    }

    public void Play_Fireworks()
    {
        PlaySound(fireworksSound);
    }

    public void Music_On()
    {
        targetMusicVolume = 0.25f;
    }

    public void Music_Off()
    {
        targetMusicVolume = 0f;
    }

    IEnumerator Start()
    {
        // We start the music with a non-looping and then transition into the loop
        musicSource.clip = gameMusicIntro;
        musicSource.loop = false;
        musicSource.Play();
        // Polls playback every frame instead of timing the clip's length, so the loop starts only
        // when the intro has actually stopped.
        while(musicSource.isPlaying)
        {
            yield return new WaitForEndOfFrame();
        }
        musicSource.clip = gameMusicLoop;
        musicSource.loop = true;
        musicSource.Play();
    }

    void Update()
    {
        // Volume changes by at most 0.25 per second, so going from silent to the on level of 0.25
        // takes one second.
        musicSource.volume = Mathf.MoveTowards(musicSource.volume, targetMusicVolume, Time.deltaTime * 0.25f);
    }
}
