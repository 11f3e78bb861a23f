// Stand-in for Pixel Crushers Common's InputDeviceManager (PixelCrushers): button names and a button-down query.
using UnityEngine;

namespace PixelCrushers
{
    public delegate bool GetInputButtonDownDelegate(string buttonName);

    public class InputDeviceManager : MonoBehaviour
    {
        public static InputDeviceManager instance { get; private set; }

        public string submitButton = "Submit";
        // Asked by IsButtonDown; the input layer (host) sets it. Without it no button counts as pressed.
        public GetInputButtonDownDelegate GetButtonDown;

        private void Awake()
        {
            if (instance == null) instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        public static bool IsButtonDown(string buttonName)
        {
            return instance != null && instance.GetButtonDown != null && instance.GetButtonDown(buttonName);
        }
    }
}
