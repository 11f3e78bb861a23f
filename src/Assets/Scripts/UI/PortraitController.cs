/*
 * Animates a talking portrait while dialogue types out. Each printed character is counted, and
 * every fourth one plays a pop sound and flips between the mouth sprites with a small tilt. When
 * the reset event fires, the portrait returns upright with its mouth closed. Head changes go
 * through SwapHead, which stores the new sprites and overlay and fires the animator, and
 * ExectuteSwap, which applies them through SetSprites.
 */
using DG.Tweening;
using Febucci.UI;
using Febucci.UI.Core.Parsing;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PortraitController : MonoBehaviour
{
    AudioSource dialoguePop;
    [SerializeField] private Image portrait, overlayImage;
    private Sprite mouthOpen, mouthClose;
    private bool isMouthOpen; //True means the active mouth is in the open state
    private int mCharCount;
    [SerializeField] private TextAnimator_TMP mText;
    [SerializeField] private Animator animator;
    [SerializeField] private VoidEventChannel resetPortrait;
    private Sprite swapClosedSprite, swapOpenSprite;

    private string setOverlay = "";

    private void OnEnable()
    {
        // The subscription follows the enable state, so a disabled portrait receives no reset
        // calls.
        resetPortrait.OnEventRaised += TypeWriterEnded;
    }

    private void OnDisable()
    {
        resetPortrait.OnEventRaised -= TypeWriterEnded;
    }

    public void OnMessage(EventMarker msg)
    {
        print(msg.name);
    }


    private void Start()
    {
        dialoguePop = SFXManager.instance.GetDialoguePop();
    }

    public void CharacterPrinted()
    {
        mCharCount++;
        // For example, characters 4, 8 and 12 trigger. With the flag starting false, character 4
        // tilts to 3 degrees with the closed sprite, and character 8 straightens with the open
        // one.
        if (mCharCount % 4 == 0)
        {
            dialoguePop.Play();
            if (isMouthOpen)
            {
                transform.DORotate(new Vector3(0,0,0), 0.1f);
                portrait.sprite = mouthOpen;
            }
            else
            {
                transform.DORotate(new Vector3(0, 0, 3), 0.1f);
                portrait.sprite = mouthClose;
            }
            isMouthOpen = !isMouthOpen;
        }
    }

    public void TypeWriterEnded()
    {
        mCharCount = 0;
        transform.DOKill();
        transform.DORotate(new Vector3(0, 0, 0), 0.1f);
        portrait.sprite = mouthClose;
    }

    public void PortraitOverride(Sprite originalSprite, Sprite closedSprite, Sprite openSprite)
    {
        // Replaces the mouth pair only when the given original matches the current closed sprite.
        // If the portrait shows any other sprite set, nothing changes.
        if (originalSprite == mouthClose)
        {
            mouthOpen = openSprite;
            mouthClose = closedSprite;
        }
    }

    public void SetSprites(Sprite closedSprite, Sprite openSprite, string overlay = "")
    {
        portrait.sprite = closedSprite;
        swapClosedSprite = closedSprite;
        swapOpenSprite = openSprite;
        mouthOpen = openSprite;
        mouthClose = closedSprite;
        // Any pending swap is cleared here, so ExectuteSwap applies a stored swap at most once.
        swapClosedSprite = null;
        swapOpenSprite = null;
        setOverlay = "";
        // An empty overlay name or "None" hides the overlay image. Any other name is looked up
        // through NPCManager for its sprite and offset.
        if (overlay != "" && overlay != "None")
        {
            OverlaySO overlaySO = GetOverlay(overlay);
            overlayImage.enabled = true;
            overlayImage.sprite = overlaySO.GetOverlaySprite();
            overlayImage.rectTransform.anchoredPosition = overlaySO.GetOverlayOffset();
        }
        else
        {
            overlayImage.enabled = false;
        }
    }

    public void SwapHead(Sprite closedSprite, Sprite openSprite, string overlay)
    {
        animator.SetTrigger("Swap");
        swapClosedSprite = closedSprite;
        swapOpenSprite = openSprite;
        setOverlay = overlay;
    }

    public void ExectuteSwap()
    {
        if (swapClosedSprite != null)
        {
            SetSprites(swapClosedSprite, swapOpenSprite, setOverlay);
        }
    }

    private OverlaySO GetOverlay(string overlayName)
    {
        return NPCManager.Instance.GetOverlay(overlayName);
    }
}
