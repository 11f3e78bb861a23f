// Stand-in for ProCamera2D's numeric boundaries extension (Com.LuisPedroFonseca.ProCamera2D).
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class ProCamera2DNumericBoundaries : MonoBehaviour
    {
        /// <summary>
        /// This stub has only top and bottom limits; ProCamera2D also has left and right
        /// boundaries.
        /// </summary>
        public float TopBoundary = 10f;
        public float BottomBoundary = -10f;

        // Keeps the camera's view (half height around y) between the bottom and top boundaries; centred if it cannot fit.
        internal float ClampY(float y, float halfHeight)
        {
            float min = BottomBoundary + halfHeight, max = TopBoundary - halfHeight;
            if (min > max) return (BottomBoundary + TopBoundary) * 0.5f;
            return y < min ? min : (y > max ? max : y);
        }
    }
}
