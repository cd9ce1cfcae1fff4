/*
 * Public hooks that play the fish's launch particles, its splash particles and sound, or its
 * wiggle sound.
 */
using UnityEngine;

public class FishAnimationEvents : MonoBehaviour {

    public ParticleSystem splashParticleEffect;
    public AudioSource splashSoundEffect;
    public AudioSource wiggleSoundEffect;

    public ParticleSystem launchParticleEffect;

    public void FishLaunch() {
        launchParticleEffect.Play();
    }

    public void FishSplash() {
        splashParticleEffect.Play();
        splashSoundEffect.Play();
    }

    public void FishWiggle() {
        wiggleSoundEffect.Play();
    }
}
