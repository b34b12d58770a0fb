// Stand-in for the packages the scripts call: Unity UI (Image and Slider, both clamped to 0..1),
// TextMeshPro (TMP_Text), Cinemachine (CinemachineVirtualCamera's lens), the Input System
// (keyboard, mouse, actions bound to a key) and the Starter Assets third-person controller. The
// start presses the keys.
using UnityEngine;
using UnityEngine.InputSystem;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        float fill;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class Slider : Component
    {
        float current;
        public float value { get => current; set => current = Mathf.Clamp01(value); }
    }
}

namespace TMPro
{
    public class TMP_Text : Component
    {
        public string text = "";
    }
}

namespace Cinemachine
{
    public struct LensSettings { public float FieldOfView; }

    public class CinemachineVirtualCamera : Component
    {
        public LensSettings m_Lens;
    }
}

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        int pressedFrame = -1;
        public bool isPressed { get; private set; }
        // True during the first frame after the press only.
        public bool wasPressedThisFrame => isPressed && pressedFrame == Engine.frame;
        public void Set(bool down)
        {
            if (down && !isPressed) pressedFrame = Engine.frame;
            isPressed = down;
        }
    }

    public class Vector2Control
    {
        public Vector2 value;
        public Vector2 ReadValue() => value;
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        public readonly ButtonControl spaceKey = new ButtonControl(), eKey = new ButtonControl(), escapeKey = new ButtonControl();
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public readonly ButtonControl leftButton = new ButtonControl();
        public readonly Vector2Control position = new Vector2Control();
    }

    public class InputAction
    {
        readonly ButtonControl control;
        bool enabled;
        public InputAction(ButtonControl control) { this.control = control; }
        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
        public bool IsPressed() => enabled && control.isPressed;
    }

    public class InputActionReference
    {
        public InputAction action;
    }
}

namespace UnityEngine.InputSystem.UI { }

namespace StarterAssets
{
    public class StarterAssetsInputs : MonoBehaviour
    {
        public Vector2 move;
        public bool cursorLocked = true;
    }

    // Walks the player on the ground plane by its inputs' move, while enabled.
    public class ThirdPersonController : MonoBehaviour
    {
        public float MoveSpeed = 2f;
        public bool isAiming;

        void Update()
        {
            Vector2 move = GetComponent<StarterAssetsInputs>().move;
            transform.position += new Vector3(move.x, 0, move.y) * MoveSpeed * Time.deltaTime;
        }

        public void StopPlayer() => GetComponent<StarterAssetsInputs>().move = Vector2.zero;
    }
}
