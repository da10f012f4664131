// Stand-in for the on-screen joystick package (namespace CnControls): a SimpleJoystick registers its
// Horizontal/Vertical virtual axes with CnInputManager while enabled. The host drags it with
// SetPosition(x, y), as a finger would; CnInputManager.GetAxisRaw sums the registered axes of a name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CnControls
{
    public class VirtualAxis
    {
        public string Name { get; private set; }
        public float Value { get; set; }

        public VirtualAxis(string name) { Name = name; }
    }

    public static class CnInputManager
    {
        private static readonly List<VirtualAxis> axes = new List<VirtualAxis>();

        static CnInputManager() { EngineLoop.Resetting += axes.Clear; }

        public static void RegisterVirtualAxis(VirtualAxis axis) { if (!axes.Contains(axis)) axes.Add(axis); }

        public static void UnregisterVirtualAxis(VirtualAxis axis) { axes.Remove(axis); }

        public static float GetAxisRaw(string name)
        {
            float sum = 0f;
            foreach (VirtualAxis axis in axes)
                if (axis.Name == name) sum += axis.Value;
            return sum;
        }
    }

    public class SimpleJoystick : MonoBehaviour
    {
        public string HorizontalAxisName = "Horizontal";
        public string VerticalAxisName = "Vertical";

        public VirtualAxis HorizontalAxis { get; private set; } = new VirtualAxis("Horizontal");
        public VirtualAxis VerticalAxis { get; private set; } = new VirtualAxis("Vertical");

        private void Awake()
        {
            // Fresh axes for every joystick, a copied one included.
            HorizontalAxis = new VirtualAxis(HorizontalAxisName);
            VerticalAxis = new VirtualAxis(VerticalAxisName);
        }

        private void OnEnable()
        {
            CnInputManager.RegisterVirtualAxis(HorizontalAxis);
            CnInputManager.RegisterVirtualAxis(VerticalAxis);
        }

        private void OnDisable()
        {
            resetBase();
            CnInputManager.UnregisterVirtualAxis(HorizontalAxis);
            CnInputManager.UnregisterVirtualAxis(VerticalAxis);
        }

        /// <summary>Lifts the finger: the stick returns to its base and both axes to 0.</summary>
        public void resetBase()
        {
            HorizontalAxis.Value = 0f;
            VerticalAxis.Value = 0f;
        }

        /// <summary>Host call: holds the stick at (x, y), cut to the unit circle as the stick's rim does.</summary>
        public void SetPosition(float x, float y)
        {
            float length = (float)Math.Sqrt(x * x + y * y);
            if (length > 1f) { x /= length; y /= length; }
            HorizontalAxis.Value = x;
            VerticalAxis.Value = y;
        }
    }
}
