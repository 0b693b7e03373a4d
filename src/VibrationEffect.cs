/*
 * Pulses a skinned mesh's material color back and forth between its original color and a dark grey
 * while the effect runs. When no pulse is active it can tint the mesh red for stun instead.
 * StartVibration begins the pulse. StopEffect either restores the color at once or lets Update
 * fade back to the original and then stop.
 */
using UnityEngine;

public class VibrationEffect : MonoBehaviour
{
    public SkinnedMeshRenderer meshrenderer;
    private bool _enabled;
    private bool _shouldDoEffect;
    private Color _targetColor;
    private Color _originalColor = new Color(1f, 1f, 1f, 1f);
    private Color _invincibleColor = new Color(0.25f, 0.25f, 0.25f, 1f);
    private Color _stunnedColor = new Color(1f, 0f, 0f, 1f);
    private float _speed;

    internal void SetMaterial(Material material)
    {
        meshrenderer.material = material;
        // The original color is read back from the renderer's material after assignment.
        _originalColor = meshrenderer.material.color;
    }

    public void SetStunnedColor(bool value)
    {
        // The stun tint is ignored while a pulse is requested, so it can't overwrite the pulsing
        // color.
        if (meshrenderer && !_shouldDoEffect)
            meshrenderer.material.color = value ? _stunnedColor : _originalColor;
    }

    public void StartVibration(float speed)
    {
        _speed = speed;
        _enabled = _shouldDoEffect = true;
        _targetColor = _invincibleColor;
    }

    public void StopEffect(bool immadiate)
    {
        if (immadiate)
        {
            meshrenderer.material.color = _originalColor;
            _shouldDoEffect = _enabled = false;
        }
        else
        {
            _shouldDoEffect = false;
            _targetColor = _originalColor;
        }
    }

    private void Update()
    {
        if (_enabled && meshrenderer)
        {
            Color newColor = meshrenderer.material.color;
            // The lerp factor is deltaTime * _speed: with a speed of 10 at 60 fps, each frame
            // closes about 17% of the remaining gap.
            newColor = Color.Lerp(newColor, _targetColor, Time.deltaTime*_speed);
            meshrenderer.material.color = newColor;
            // Arrival means r, g and b are each within 0.01 of the target; alpha is ignored.
            if (Mathf.Abs(newColor.r - _targetColor.r) <= 0.01f
                && Mathf.Abs(newColor.g - _targetColor.g) <= 0.01f
                && Mathf.Abs(newColor.b - _targetColor.b) <= 0.01f)
            {
                if (_shouldDoEffect)
                {
                    // While pulsing, each arrival swaps the target between the original and grey;
                    // after a non-immediate stop, arriving at the original color ends the updates.
                    _targetColor = _originalColor == _targetColor ? _invincibleColor : _originalColor;
                }
                else
                {
                    _enabled = false;
                }
            }
        }
    }
}
