// Stand-in for ProCamera2D's camera component and its camera targets (Com.LuisPedroFonseca.ProCamera2D).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    [Serializable]
    public class CameraTarget
    {
        public Transform TargetTransform;
        internal float influenceH = 1f, influenceV = 1f;
        internal Vector2 offset;
        internal float weight = 1f;
        internal float fadeSpeed;
    }

    public class ProCamera2D : MonoBehaviour
    {
        public List<CameraTarget> CameraTargets = new List<CameraTarget>();

        public CameraTarget AddCameraTarget(Transform targetTransform, float targetInfluenceH = 1f, float targetInfluenceV = 1f,
            float duration = 0f, Vector2 targetOffset = default(Vector2))
        {
            CameraTarget t = new CameraTarget { TargetTransform = targetTransform, influenceH = targetInfluenceH,
                influenceV = targetInfluenceV, offset = targetOffset };
            if (duration > 0f) { t.weight = 0f; t.fadeSpeed = 1f / duration; }
            CameraTargets.Add(t);
            return t;
        }

        public void RemoveCameraTarget(Transform targetTransform, float duration = 0f)
        {
            for (int i = CameraTargets.Count - 1; i >= 0; i--)
                if (CameraTargets[i].TargetTransform == targetTransform) Fade(i, duration);
        }

        public void RemoveAllCameraTargets(float duration = 0f)
        {
            for (int i = CameraTargets.Count - 1; i >= 0; i--) Fade(i, duration);
        }

        private void Fade(int i, float duration)
        {
            if (duration <= 0f) CameraTargets.RemoveAt(i);
            else CameraTargets[i].fadeSpeed = -1f / duration;
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            float sx = 0f, sy = 0f, wx = 0f, wy = 0f;
            for (int i = CameraTargets.Count - 1; i >= 0; i--)
            {
                CameraTarget t = CameraTargets[i];
                if (t.fadeSpeed != 0f)
                {
                    t.weight = Math.Clamp(t.weight + t.fadeSpeed * dt, 0f, 1f);
                    if (t.fadeSpeed < 0f && t.weight <= 0f) { CameraTargets.RemoveAt(i); continue; }
                    if (t.fadeSpeed > 0f && t.weight >= 1f) t.fadeSpeed = 0f;
                }
                if (t.TargetTransform == null) continue;
                Vector3 p = t.TargetTransform.position;
                float h = t.influenceH * t.weight, v = t.influenceV * t.weight;
                sx += (p.x + t.offset.x) * h; wx += h;
                sy += (p.y + t.offset.y) * v; wy += v;
            }

            ProCamera2DShake shake = GetComponent<ProCamera2DShake>();
            Vector3 shakeOffset = shake != null ? shake.applied : Vector3.zero;
            Vector3 pos = transform.position;
            float x = pos.x - shakeOffset.x, y = pos.y - shakeOffset.y;
            // Unlike ProCamera2D, which eases toward its targets with its follow smoothness
            // settings, this stub moves the camera straight to the weighted average of its targets
            // every frame, with no smoothing.
            if (wx > 0f) x = sx / wx;
            if (wy > 0f) y = sy / wy;

            ProCamera2DNumericBoundaries bounds = GetComponent<ProCamera2DNumericBoundaries>();
            if (bounds != null && bounds.enabled)
            {
                Camera cam = GetComponent<Camera>();
                y = bounds.ClampY(y, cam != null ? cam.orthographicSize : 0f);
            }
            transform.position = new Vector3(x + shakeOffset.x, y + shakeOffset.y, pos.z);
        }
    }
}
