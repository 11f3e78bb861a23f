// Stand-in for Pixel Crushers Common's InputDeviceManager (PixelCrushers): button names and a button-down query.
using UnityEngine;

namespace PixelCrushers
{
    public class InputDeviceManager : MonoBehaviour
    {
        public static InputDeviceManager instance { get; private set; }

        public string submitButton = "Submit";

        private void Awake()
        {
            if (instance == null) instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        // There is no keyboard or gamepad here: the player's input reaches the game through PlayerInput.
        public static bool IsButtonDown(string buttonName)
        {
            // Always false for every button, unlike Pixel Crushers, which reads the input.
            return false;
        }
    }
}
