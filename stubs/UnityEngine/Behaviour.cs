// Stand-in for Unity's Behaviour (UnityEngine): a component that can be enabled or disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (gameObject is not null) Engine.Sync(this);
            }
        }

        public bool isActiveAndEnabled { get { return isEnabled && gameObject is not null && gameObject.activeInHierarchy; } }

        internal override bool IsEnabled { get { return isEnabled; } }
    }
}
