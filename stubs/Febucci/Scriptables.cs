// Stand-in for Febucci Text Animator's action and effect assets (Febucci.UI.Actions, Febucci.UI.Effects).
using System.Collections;
using UnityEngine;
using Febucci.UI.Core;
using Febucci.UI.Core.Parsing;

namespace Febucci.UI.Actions
{
    public abstract class ActionScriptableBase : ScriptableObject
    {
        public abstract IEnumerator DoAction(ActionMarker action, TypewriterCore typewriter, TypingInfo typingInfo);
    }
}

namespace Febucci.UI.Effects
{
    public class WaveBehavior : ScriptableObject
    {
        public float baseAmplitude = 0.5f;
    }

    public class WiggleBehavior : ScriptableObject
    {
        public float baseAmplitude = 0.2f;
    }
}
