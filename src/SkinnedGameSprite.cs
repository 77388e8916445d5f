/*
 * Swaps the sprite of a SpriteRenderer or UI Image on the same object to match the current game
 * skin. On enable it stores the current sprite for RevertSprite and subscribes to the skin
 * manager's reactive current skin. SkinSprite maps each emitted skin to one of its sprites, or for
 * ByName looks the sprite up by SpriteName. A non-null result is applied to whichever renderer is
 * present and announced through the matching event, while a null result leaves the sprite as it
 * was.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using MelleVel.Scenes.Game.Elements;
using UniRx;

public class SkinnedGameSprite : MonoBehaviour {
    public string			SpriteName;
    protected SpriteRenderer		SpriteRenderer;
    protected Image			Image;
    protected Sprite			CacheSprite;
    private IDisposable		SkinSubscription;

    public SkinnedGameSpriteType SkinSprite;
    public event Action<Image> OnImageChanged;
    public event Action<SpriteRenderer> OnSpriteRendererChanged;

    public void		OnEnable(){
	SpriteRenderer= GetComponent<SpriteRenderer>();
	Image = GetComponent<Image>();
	if(SpriteRenderer != null){
	    CacheSprite = SpriteRenderer.sprite;
	}
	// If both components are present, the Image's sprite becomes the cached original.
	if(Image != null){
	    CacheSprite= Image.sprite;
	}
	// The subscription is disposed in OnDisable, and AddTo(this) also ends it when this object is
	// destroyed.
	SkinSubscription = GameSkinManager
	    .Instance
	    .CurrentSkinReactive
	    .Subscribe(OnCurrentSkinChanged)
	    .AddTo(this);
    }
    void		OnDisable(){
	if(SkinSubscription != null){
	    SkinSubscription.Dispose();
	    SkinSubscription = null;
	}
    }
    /// <summary>
    /// Restores the sprite cached at the latest enable. After a skin change followed by a
    /// re-enable, that is the skinned sprite rather than the first one loaded.
    /// </summary>
    public void		RevertSprite(){
	if(SpriteRenderer != null){
	    SpriteRenderer.sprite= CacheSprite;
	}
	if(Image != null){
	    Image.sprite = CacheSprite;
	}
    }
    protected void	OnCurrentSkinChanged(GameSkin Skin){
	Sprite Candid = null;
	switch(SkinSprite){
	case SkinnedGameSpriteType.CashIcon:
	    Candid = Skin.CashIcon;
	    break;
	case SkinnedGameSpriteType.CoinIcon:
	    Candid = Skin.CoinIcon;
	    break;
	case SkinnedGameSpriteType.PlotGameplay:
	    Candid = Skin.Plot;
	    break;
	case SkinnedGameSpriteType.PlotPlanting:
	    Candid = Skin.WaterPlot;
	    break;
	case SkinnedGameSpriteType.CoinHudIcon:
	    Candid = Skin.CoinHudIcon;
	    break;
	case SkinnedGameSpriteType.CashHudIcon:
	    Candid = Skin.CashHudIcon;
	    break;
	case SkinnedGameSpriteType.CoinHiResIcon:
	    Candid = Skin.CoinHiResIcon;
	    break;
	case SkinnedGameSpriteType.CashHiResIcon:
	    Candid = Skin.CashHiResIcon;
	    break;
	case SkinnedGameSpriteType.CoinStackBanner:
	    Candid = Skin.CoinStackBanner;
	    break;
	case SkinnedGameSpriteType.ByName:
	    Candid = Skin.FindSprite(SpriteName);
	    break;
	case SkinnedGameSpriteType.CoinIconInWatering:
	    Candid = Skin.CoinIconInWatering;
	    // Falls back to the regular coin icon when the skin has no watering variant.
	    if (Candid == null)
	    {
		Candid = Skin.CoinIcon;
	    }
	    break;
	case SkinnedGameSpriteType.GoldJarIcon:
	    Candid = Skin.GoldJarIcon;
	    break;
	case SkinnedGameSpriteType.GoldJarIconSmall:
	    Candid= Skin.GoldJarIconSmall;
	    break;
        case SkinnedGameSpriteType.LEDBannerOff:
	    Candid = Skin.LEDBannerOff;
	    break;
        case SkinnedGameSpriteType.LEDBannerOn:
	    Candid = Skin.LEDBannerOn;
            break;
    }
	// Events fire only after a sprite has been applied. For example, SkinnedGameSpriteAutoResizer
	// resizes the Image on OnImageChanged.
	if(Candid!= null){
	    if(SpriteRenderer != null){
		SpriteRenderer.sprite = Candid;
		if(OnSpriteRendererChanged != null){
			OnSpriteRendererChanged(SpriteRenderer);
		}
	    }
	    if(Image != null){
		Image.sprite = Candid;
		if (OnImageChanged != null){
			OnImageChanged(Image);
		}
	    }
	}
    }
}
