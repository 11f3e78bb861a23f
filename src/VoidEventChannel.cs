using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu(menuName = "ScriptableObjects/Events/Void Event")]
public class VoidEventChannel : ScriptableObject
{
    /// <summary>
    /// A public delegate field, so assigning with = replaces every subscriber; listeners should
    /// subscribe with += and -=.
    /// </summary>
    public UnityAction OnEventRaised;

    //For specifying what the channel does.
    //I assume I have to write a custom inspector.
    [SerializeField, TextArea(5, 10)] private string description;

    public void RaiseEvent()
    {
        /*
         * null if OnEventRaised is null, 
         * or Invoke() 
         * if OnEventRaised is not null
         */
        OnEventRaised?.Invoke();
    }

    public void SetDescription(string text)
    {
        description = text;
    }
    public string GetDescription()
    {
        return description;
    }
}
