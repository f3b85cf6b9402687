/*
 * Shows or hides the weapon model and plays a scale punch for each upgrade outcome. The outcomes
 * differ only in punch size.
 */
using DG.Tweening;
using UnityEngine;

public class WeaponVisualController : MonoBehaviour
{
    [SerializeField] private float successPunchScale = 0.3f;
    [SerializeField] private float failPunchScale = 0.08f;
    /// <summary>
    /// This value is negative, so the destroyed punch shrinks the weapon first instead of swelling
    /// it.
    /// </summary>
    [SerializeField] private float destroyedPunchScale = -0.5f;
    [SerializeField] private float protectedPunchScale = 0.15f;
    [SerializeField] private float feedbackDuration = 0.25f;
    [SerializeField] private int feedbackVibrato = 8;

    private Tween feedbackTween;

    public void SetWeapon(Weapon weapon)
    {
        if (weapon == null)
        {
            StopFeedback();
        }

        gameObject.SetActive(weapon != null);
    }

    public void PlaySuccess()
    {
        PlayFeedback(successPunchScale);
    }

    public void PlayFail()
    {
        PlayFeedback(failPunchScale);
    }

    public void PlayDestroyed()
    {
        PlayFeedback(destroyedPunchScale);
    }

    public void PlayProtected()
    {
        PlayFeedback(protectedPunchScale);
    }

    private void PlayFeedback(float punchScale)
    {
        // Kills any running punch and resets the scale to 1 first. A new punch then starts from
        // rest rather than from a mid-punch size, which the tween would keep as its base.
        StopFeedback();
        feedbackTween = transform
            .DOPunchScale(Vector3.one * punchScale, feedbackDuration, feedbackVibrato, 0.8f)
            .SetEase(Ease.OutQuad);
    }

    private void StopFeedback()
    {
        feedbackTween?.Kill();
        transform.localScale = Vector3.one;
    }
}
