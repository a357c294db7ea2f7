/*
 * An effect backed by particle systems whose play, pause or stop state can be set, optionally
 * fetching its emitters again first.
 */
using Assets.Scripts.Enums;
using UnityEngine;

namespace Assets.Scripts.Interfaces
{
    public interface IEffectEmitter
    {
        ParticleSystem[] Emitters { get; }

        void SetEmitterState(EmitterState newState, GameObject effectParent, bool refetchEmitters = false);
    }
}
