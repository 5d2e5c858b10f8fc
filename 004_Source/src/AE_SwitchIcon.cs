/*
 * Shows originalSprite at Start and swaps once to levelUpSprite on the first frame that swap is
 * true with both references set. Later swaps do nothing, because _switched stays set.
 */
using UnityEngine;
using UnityEngine.UI;

public class AE_SwitchIcon : MonoBehaviour
{
    public Image image;
    public Sprite originalSprite;
    public Sprite levelUpSprite;
    public bool swap;

    private bool _switched;

    void Start()
    {
        _switched = false;
        swap = false;
        if (image != null)
        {
            image.sprite = originalSprite;
        }
    }

    void Update()
    {
        if (_switched || image == null || levelUpSprite == null || !swap)
            return;

        image.sprite = levelUpSprite;
        _switched = true;
    }
}
