using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class MobileDisableAutoSwitchControls : MonoBehaviour
{
}
