/*
 * Pools text popups and places them under a menu root. Each popup returns to the pool by itself
 * when its animation-complete event fires, and the handler removes itself first.
 */
using SYBEVAN.DependencyInjection.Factories;
using UnityEngine;

public class UITextPopFactory : MonoFactory<TextPopup>
{
    private Transform _menuRoot;

    public UITextPopFactory(TextPopup prefab, Transform root, int initialSize = 10) : base(prefab, initialSize)
    {
        _menuRoot = root;
    }
    
    public void CreateNewPopText(string text, Vector3 spawnPosition)
    {
        TextPopup instance = Spawn();
        // SetParent keeps world pose here, so the scale is reset to one and the position is then
        // set in world space.
        instance.Transform.SetParent(_menuRoot);
        instance.Transform.localScale = Vector3.one;
        instance.AnimationComplete += OnTextPopupAnimationComplete;
        instance.Transform.position = spawnPosition;
        instance.SetText(text);
    }

    private void OnTextPopupAnimationComplete(TextPopup popupInstance)
    {
        popupInstance.AnimationComplete -= OnTextPopupAnimationComplete;
        Despawn(popupInstance);
    }
}
