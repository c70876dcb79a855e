/*
 * Switches a set of particle systems on only after a delay each time this component is enabled,
 * and switches them off again as soon as it is disabled. The delay is either a number of frames or
 * a number of seconds, and the frame count wins when both are set. When the systems array is null
 * or empty, the ParticleSystem list from GetComponentsInChidrenEvenInactiveOnes on this object is
 * used instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Extensions;

public class ActiveParticlesLater : MonoBehaviour
{
    public ParticleSystem[] systems;
    /// <summary>
    /// Any value above zero waits that many frames and the timeDelay is ignored; zero or a negative
    /// value falls through to timeDelay.
    /// </summary>
    public int frameDelay = -1;
    public float timeDelay = -1f;
    private void Start()
    {
    }

    public void OnEnable()
    {
        StartCoroutine(this.ActivateParticles());
    }

    public void OnDisable()
    {
        // Stopping the pending coroutine first keeps a delayed activation from switching the
        // systems back on after they were turned off here.
        this.StopAllCoroutines();
        if (this.systems != null && this.systems.Length > 0)
        {
            for (int i = 0; i < this.systems.Length; i++)
            {
                ParticleSystem particleSystem = this.systems[i];
                particleSystem.gameObject.SetActive(false);
            }
        }
        else
        {
            List<ParticleSystem> childSystems = this.gameObject.GetComponentsInChidrenEvenInactiveOnes<ParticleSystem>();
            foreach (ParticleSystem childSystem in childSystems)
            {
                childSystem.gameObject.SetActive(false);
            }
        }
    }

    private IEnumerator ActivateParticles()
    {
        // For example, frameDelay 3 yields three times, so the systems switch on during the fourth
        // frame after OnEnable.
        if (this.frameDelay > 0)
        {
            for (int i = 0; i < this.frameDelay; i++)
            {
                yield return null;
            }
        }
        else
        {
            if (this.timeDelay > 0f)
            {
                float timeStarted = Time.time;
                // Time.time is scaled game time, so with a time scale of 0 this delay never runs
                // out.
                while (Time.time - timeStarted < this.timeDelay)
                {
                    yield return null;
                }
            }
        }
        if (this.systems != null && this.systems.Length > 0)
        {
            for (int j = 0; j < this.systems.Length; j++)
            {
                ParticleSystem particleSystem = this.systems[j];
                particleSystem.gameObject.SetActive(true);
            }
        }
        else
        {
            List<ParticleSystem> childSystems = this.gameObject.GetComponentsInChidrenEvenInactiveOnes<ParticleSystem>();
            foreach (ParticleSystem childSystem in childSystems)
            {
                childSystem.gameObject.SetActive(true);
            }
        }
    }

    private void Update()
    {
    }
}
