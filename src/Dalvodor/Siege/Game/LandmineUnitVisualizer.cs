/*
 * Keeps a landmine hidden from the other side. For its own side (team 0), or in offline play, it
 * briefly reveals the mine on spawn and on damage, then fades it out with a shader dissolve value
 * and the shadow's alpha before hiding it again. Triggering through SetAnimationMode sets the
 * activated flag, which keeps the mine visible, plays its team's effect and loops its sound. A
 * celebration clears that flag, and the death sequence stops the sound coroutine. Offline, hiding
 * moves the renderers to a per-team minimap layer; online, it deactivates them.
 */
using System.Collections;
using UnityEngine;

namespace Dalvodor.Siege.Game
{

public class LandmineUnitVisualizer : UnitVisualizer
{
    public ParticleSystem[] triggeredEffects;

    public AudioClip triggeredAudioClip;
    public float triggeredAudioLoopDuration;

    public MeshRenderer shadow;

    public float spawnShowTime;
    public float damageShowTime;

    public static int dissolveHash;

    private bool activated;

    private Coroutine showUnitCoroutine;
    private Coroutine triggeredAudioCoroutine;

    private Color shadowColor;

    private ParticleSystem triggeredEffect;

    public override void Init(Unit unit)
    {
        base.Init(unit);

        dissolveHash = Shader.PropertyToID("_DissolveAmount");
        shadowColor = shadow.material.GetColor(colorHash);

        // The effects array is indexed by team side, so it needs an entry for each side value.
        triggeredEffect = triggeredEffects[TeamSide];
        
        if (TeamSide == 0 || GameMaster.instance.offlineMode)
        {
            ShowUnit(spawnShowTime);
        }
    }

    public override void RunDeathSequence()
    {
        HideUnit();

        if (triggeredEffect != null)
        {
            triggeredEffect.Stop();
        }

        if (triggeredAudioCoroutine != null)
        {
            StopCoroutine(triggeredAudioCoroutine);
        }

        base.RunDeathSequence();
    }

    private void ShowUnit(float showDuration)
    {
        // Once triggered the mine stays fully visible, so later reveals from spawn or damage are
        // ignored.
        if (activated)
        {
            return;
        }

        // A reveal during a running one restarts the fade from full visibility rather than running
        // two fades on the same materials.
        if (showUnitCoroutine != null)
        {
            StopCoroutine(showUnitCoroutine);
            showUnitCoroutine = null;
        }

        showUnitCoroutine = StartCoroutine(ShowUnitForDuration(showDuration));
    }

    private IEnumerator ShowUnitForDuration(float showDuration)
    {
        UnhideUnit();

        var progress = 0f;

        while (progress <= showDuration)
        {
            progress += Time.deltaTime;

            // t falls from 1 to 0 across the duration; with a 2 second duration, 0.5 seconds in
            // gives t = 0.75, so dissolve is 0.75 and the shadow is three quarters of the way from
            // clear to its cached color.
            var t = 1 - Mathf.Clamp01(progress / showDuration); 

            teamRenderer.material.SetFloat(dissolveHash, t);
            shadow.material.SetColor(colorHash, Color.Lerp(Color.clear, shadowColor, t));

            yield return null;
        }

        // After hiding, the materials are reset to fully solid so the next reveal or trigger
        // starts from a visible state.
        HideUnit();

        teamRenderer.material.SetFloat(dissolveHash, 1);
        shadow.material.SetColor(colorHash, shadowColor);
    }

    public override void HideUnit()
    {
        if (GameMaster.instance.offlineMode)
        {
            if (TeamSide == 0)
            {
                teamRenderer.gameObject.layer = LayerMask.NameToLayer("MinimapPlayer1");
                shadow.gameObject.layer = LayerMask.NameToLayer("MinimapPlayer1");
            }
            else
            {
                teamRenderer.gameObject.layer = LayerMask.NameToLayer("MinimapPlayer2");
                shadow.gameObject.layer = LayerMask.NameToLayer("MinimapPlayer2");
            }
        }
        else
        {
            base.HideUnit();
            shadow.gameObject.SetActive(false);
        }
    }

    public override void UnhideUnit()
    {
        if (GameMaster.instance.offlineMode)
        {
            teamRenderer.gameObject.layer = LayerMask.NameToLayer("Default");
            shadow.gameObject.layer = LayerMask.NameToLayer("Default");
        }
        else
        {
            base.UnhideUnit();
            shadow.gameObject.SetActive(true);
        }
    }

    public override void SetAnimationMode(int mode)
    {
        // The mode value is not read; any call counts as the mine going off.
        UnhideUnit();

        if (triggeredEffect != null)
        {
            triggeredEffect.Play();
        }

        activated = true;

        // The sound repeats every loop duration for as long as activated stays true.
        triggeredAudioCoroutine = StartCoroutine(PlayTriggeredAudio(triggeredAudioLoopDuration));

        if (showUnitCoroutine != null)
        {
            StopCoroutine(showUnitCoroutine);
            showUnitCoroutine = null;
        }

        teamRenderer.material.SetFloat(dissolveHash, 1);
        shadow.material.SetColor(colorHash, shadowColor);
    }

    private IEnumerator PlayTriggeredAudio(float loopDuration)
    {
        while (activated)
        {
            AudioManager.instance.Play3DAudio(audioSource, triggeredAudioClip);

            yield return new WaitForSeconds(loopDuration);
        }

    }

    public override void HandleDamage()
    {
        // Damage gives the same reveal as spawning, with its own duration, for the owning side or
        // offline.
        if (TeamSide == 0 || GameMaster.instance.offlineMode)
        {
            ShowUnit(damageShowTime);
        }
    }

    public override void PlayCelebration(bool winner)
    {
        base.PlayCelebration(winner);

        // Clearing the flag ends the audio loop once its current wait finishes.
        activated = false;
        
        if (triggeredEffect != null)
        {
            triggeredEffect.Stop();
        }
    }
}

}
