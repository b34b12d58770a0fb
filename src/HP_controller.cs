/*
 * Mirrors the shared DragonProjectile.HP on this object's Slider every frame, with 30 HP drawn as
 * a full bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class HP_controller : MonoBehaviour
{
    private Slider slider;
    void Start()
    {
        slider=GetComponent<Slider>();
    }
    void Update()
    {
        // Dividing by 30f keeps the result fractional: 15 HP gives 0.5.
        slider.value=DragonProjectile.HP/30f;
    }
}
