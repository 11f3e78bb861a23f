/*
 * Adds a Text Animator action that raises resetPortrait and then pauses the typewriter. The pause
 * length in seconds comes from the action's first parameter, or from defaultTime when no parameter
 * is given.
 */
using System;
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using Febucci.UI.Core;
using Febucci.UI.Core.Parsing;
using Febucci.UI.Actions;

[System.Serializable]
[CreateAssetMenu(fileName = "YourCustomAction",
    menuName = "Text Animator/Custom/Kindergarten Wait")]
public class KindergartenWait : ActionScriptableBase
{
    public VoidEventChannel resetPortrait;
    public float defaultTime;
    public override IEnumerator
        DoAction(ActionMarker action, TypewriterCore typewriter, TypingInfo typingInfo)
    {
        float targetTime = defaultTime;
       

        if (action.parameters.Length > 0)
        {
            FormatUtils.TryGetFloat(action.parameters[0], defaultTime, out targetTime);
        }

        resetPortrait.RaiseEvent();
        float elapsed = 0;
        //wait time
        while (elapsed <= targetTime)
        {
            elapsed += typewriter.TextAnimator.time.deltaTime;
            yield return null;
        }

    }
}
