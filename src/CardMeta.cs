/*
 * Turns a server card record into card data and supplies that card's artwork frame by frame.
 * loadFieldsFromServerObject fills the stats and flags from a Parse object and gives any missing
 * key a default. loadImageToSprite shows a frame's sprite in one of two ways: it reuses a sprite
 * from the sprites array, which internal_loadsprite fills, or it works out the local cache path
 * and hands the request to ServerData. The per-frame arrays are indexed by frame number. The
 * shared loaded counters in DeckBuilder, CardCollectionsManager and Values go up each time
 * loadImageToSprite returns without handing off. ChangeFrameRarity tints a glow image by rarity.
 */
using UnityEngine;
using System.IO;
using Parse;
using UnityEngine.UI;
using System;

public class CardMeta
{
    public string name;
    public string id;
    public int level;
    public int stage;
    public int numConsumable;
    public string desc;
    public string quote;
    public string briefDesc;
    public bool isActive = false;
    public int type;
    public int symbolType;
    public int abilityType;
    public string category; 
    public int attack;
    public int defense;
    public int rarity;
    public string objectID;
    public Uri url;
    public bool hasurl;
    public bool imgLoaded;
    public WWW www;
    public Texture2D myTexture;
    public Texture2D myTextureCache;
    public bool imgLocal;
    public string localfilepath;
    public string lastDownloadedUri;
    public DateTime lastDownloadedImage;           // Time of last image download.
    public int frameType;
    private string fname = string.Empty;
    public bool isLoading;
    public bool isStartingCharacter = false;
    public bool isStealable = false;
    public bool isConsumable = false;
    public bool canLoad = true;                     // Should a particuler object loads its images or not?

    // Animation Audio Variables
    public string charSoundId;

    // Image name derived from the card name without spaces
    public string imgName = string.Empty;
    /// <summary>
    /// Per-frame arrays hold one slot for each frame index from 0 to Values.maxStage - 1, and
    /// loadImageToSprite clamps the requested frame into that range before it indexes them.
    /// </summary>
    public string[] imgNames = new string[Values.maxStage];

    public Sprite[] sprites = new Sprite[Values.maxStage];          // this would only be a temporary holder..
    /// <summary>
    /// Set by loadImageToSprite to whether the cached file for that frame was found on disk, and
    /// cleared again when resetImage is passed.
    /// </summary>
    public bool[] imgLocals = new bool[Values.maxStage];
    /// <summary>
    /// Only written when the cache file exists, so a slot can still hold the path from an earlier
    /// successful check.
    /// </summary>
    public string[] localFilePaths = new string[Values.maxStage];


    public bool excludeFromCardPack;

    /// <summary>
    /// Loads current image url as sprite..
    /// </summary>
    /// <param name="sr"></param>
    public void loadImageToSprite(SpriteRenderer sr, Image img)
    {
        // Shorthand for frame 0, keeping any cached sprite or file.
        loadImageToSprite(sr, img, false, 0);
    }

    public void loadImageToSprite(SpriteRenderer sr, Image img, int frameType)
    {
        loadImageToSprite(sr, img, false, frameType);
    }

    /// <summary>
    /// In the cached-sprite branch a null SpriteRenderer or Image is skipped, so either target may
    /// be left out.
    /// </summary>
    public void loadImageToSprite(SpriteRenderer sr, Image img, bool resetImage, int frameType)
    {
        // The field stores the frame as passed, before clamping, so a request for frame -1 leaves
        // frameType at -1 while the arrays are read at index 0.
        this.frameType = frameType;
        this.canLoad = true;
        this.isLoading = true;

        // Clamps into 0 to maxStage-1: with maxStage 3, a request for 5 becomes 2 and -1 becomes
        // 0.
        if (frameType < 0)
        {
            frameType = 0;
        }

        if (frameType > (Values.maxStage - 1))
        {
            frameType = (Values.maxStage - 1);
        }

        // If the particular sprite has already been loaded. Just display it, no need to re download
        if(sprites[frameType] != null)
        {
            if (sr != null)
            {
                sr.sprite = sprites[frameType];
            }
            if (img != null)
            {
                img.sprite = sprites[frameType];
            }
            // A cache hit counts as a finished load for all three counters, as the no-URL branch
            // below does, so anything waiting on those totals still advances.
            isLoading = false;
            DeckBuilder.totalLoaded++;
            CardCollectionsManager.totalLoaded++;
            Values.totalImageLoaded++;
            return;
        }

 
        
        // Without a URL there is no file name to build a cache path from, so the load is counted
        // as done and nothing is shown.
        if (!hasurl)
        {
            Debug.LogError(" CARD METADATA HAS NO IMAGE URL: name=" + this.name + " id=" + this.objectID);
            Values.totalImageLoaded++;
            isLoading = false;
            CardCollectionsManager.totalLoaded++;
            DeckBuilder.totalLoaded++;
            return;
        }

        // Must run before the log lines below, since it sets fname, which they print.
        string lf = getLocalFilePath(frameType);

        // Records whether this frame's image is already cached on disk, and ServerData is later
        // passed this object along with the frame index.
        if (File.Exists(lf))
        {
            Util.logR("file exists! " + fname);
            imgLocals[frameType] = true;
            localFilePaths[frameType] = lf;
        }
        else
        {
            imgLocals[frameType] = false;
            Util.logR("filedoesn't exist!: " + fname);
        }

        // this is for the card collections ... if one card's image is updated ... it will not display..
        // we will have to reset it first
        if (resetImage)
        {
            // Forces the frame to be treated as not cached even when the file exists, so the
            // cached copy is not used for this load.
            imgLocals[frameType] = false;
        }

        // Unlike the early returns above, this path leaves isLoading true and raises no counters
        // here.
        ServerData.Instance.loadTextureToCardDef(this, true, sr, img, frameType);
    }

    string getLocalFilePath(int frameType)    // Builds the local cache path for the texture
    {
        // Reads url directly, and loadImageToSprite only calls this after its hasurl check.
        string sfile = url.ToString();
        string Fn = Path.GetFileNameWithoutExtension(sfile);
        string Ext = Path.GetExtension(sfile);
        string fileName = Path.GetFileName(sfile);
        fname = fileName;
        // Inserts the frame number four characters from the end, just before a dot and
        // three-letter extension: card.png with frame 2 gives card2.png, so each frame gets its
        // own file.
        fname = fileName.Insert(fname.Length - 4, frameType.ToString());
        Util.logR("local file name only:" + fname);
        
        string imagePath = Application.persistentDataPath + "//cards//";
        // Creates the cards folder under persistentDataPath when it is absent and does nothing if
        // it already exists, so the returned path points into an existing directory.
        Directory.CreateDirectory(imagePath);

        string targetPath = imagePath + fname;
        Util.logR("full file path" + targetPath);
        return targetPath;
    }

    /// <summary>
    /// Wraps a texture in a sprite for the given frame and stores it in sprites, where
    /// loadImageToSprite finds it on a later call.
    /// </summary>
    public void internal_loadsprite(int frameType, Texture2D myTexture)
    {
        // A missing or destroyed texture is logged and leaves the frame's slot as it was.
        if (!myTexture)
        {
            Debug.LogError("ERROR - NO TEXTURE FOR CARD: " + this.name);
            return;
        }
        Rect targetRect = new Rect(0, 0, myTexture.width, myTexture.height);
        Vector2 v2;
        v2 = new Vector2();
        v2.Normalize();
        Util.logR("creating sprite from texture! " + this.name);
        
        // Uses the whole texture with a centred pivot at 100 pixels per unit.
        Sprite mySp = Sprite.Create(myTexture, targetRect, new Vector2(0.5f, 0.5f), 100f);
        this.sprites[frameType] = mySp;
    }
    /// <summary>
    /// Copies a Parse record into this card, giving each missing key a default (0, empty text, or
    /// -1 for type). The image name is the card name with spaces removed, so Fire Mage becomes
    /// FireMage. A null record is only logged and changes nothing.
    /// </summary>
    public void loadFieldsFromServerObject(ParseObject p)
    {
        if (p != null)
        {
            this.objectID = p.ObjectId;
            if (p.ContainsKey("name"))
            {
                this.name = p.Get<string>("name");
                
            }
            else
            {
                this.name = "not available";
            }

            if (p.ContainsKey("quotes"))
            {
                this.quote = p.Get<string>("quotes");
            }
            else
            {
                quote = string.Empty;
            }

            // get attack
            if (p.ContainsKey("attack"))
            {
                this.attack = p.Get<int>("attack");
            }
            else
            {
                this.attack = 0;
            }

            // get defense
            if (p.ContainsKey("defense"))
            {
                this.defense = p.Get<int>("defense");
            }
            else
            {
                this.defense = 0;
            }
            // get symbol
            if (p.ContainsKey("symbol"))
            {
                this.symbolType = p.Get<int>("symbol");
            }
            else
            {
                this.symbolType = 0;
            }
            // get rarity
            if (p.ContainsKey("rarity"))
            {
                this.rarity = p.Get<int>("rarity");
            }
            else
            {
                this.rarity = 0;
            }

            // get description
            if (p.ContainsKey("fullDescription"))
            {
                desc = p.Get<string>("fullDescription");
            }
            else
            {
                this.desc = string.Empty;
            }

            // get type
            if (p.ContainsKey("type"))
            {
                type = p.Get<int>("type");
            }
            else
            {
                type = -1; // this is none..
            }
            
            // Only ability and artifact cards set isConsumable; for any other type it keeps its
            // current value, false on a new object.
            if (type == Values.c_abilities)
            {
                if (p.ContainsKey("abilityType"))
                {
                    abilityType = p.Get<int>("abilityType");
                }
                else
                {
                    abilityType = 0;
                }


                // consumables?
                if (Values.potionConsumable)
                {
                    // Whether abilities are consumable comes from the global
                    // Values.potionConsumable switch, not from the record.
                    this.isConsumable = true;
                }
                else
                {
                    this.isConsumable = false;
                }

                if (this.isConsumable)
                {
                    if (p.ContainsKey("numConsumable"))
                    {
                        numConsumable = p.Get<int>("numConsumable");
                    }
                    else
                    {
                        // Consumable cards without a numConsumable key get 3 uses; non-consumable
                        // cards leave numConsumable untouched.
                        numConsumable = 3;
                    }
                }
            }

            // Same rule as for abilities, but governed by Values.weaponConsumable.
            if (type == Values.c_artifacts)
            {
                // consumables?
                if (Values.weaponConsumable)
                {
                    this.isConsumable = true;
                }
                else
                {
                    this.isConsumable = false;
                }

                if (this.isConsumable)
                {
                    if (p.ContainsKey("numConsumable"))
                    {
                        numConsumable = p.Get<int>("numConsumable");
                    }
                    else
                    {
                        numConsumable = 3;
                    }
                }
            }

            // is starting character?
            bool truth;
            // Unlike the other flags, isStartingCharacter only changes when the key holds a bool;
            // otherwise it keeps its earlier value.
            if (p.TryGetValue<bool>("isStartingCharacter", out truth))
            {
                isStartingCharacter = truth;
            }

            
            // get isactive..
            if (p.ContainsKey("isActive"))
            {
                isActive = p.Get<bool>("isActive");
            }
            else
            {
                isActive = true; // default is true for legacy
            }

            if (p.ContainsKey("excludeFromCardPack"))
            {
                excludeFromCardPack = p.Get<bool>("excludeFromCardPack");
            }
            else
            {
                excludeFromCardPack = false;
            }


            // Save the image name
            imgName = this.name.Replace(" ", string.Empty);

            // Read through the shared sUtil helper rather than ContainsKey, so a missing key
            // yields whatever that helper returns.
            charSoundId = sUtil.getStringServerObject(p, "charSoundId");
        }
        else
        {
            Debug.LogError("CARD_DEF: INVALID SERVER OBJECT ... ");
        }
    }

    /// <summary>
    /// Tints the glow by rarity: common black, uncommon blue, rare magenta, legendary yellow, and
    /// any other rarity black as well. A null or destroyed image is skipped.
    /// </summary>
    public void ChangeFrameRarity(Image glowImg)
    {
        if (glowImg)
        {
            if (rarity == Values.rarityCommon)
            {
                glowImg.color = Color.black;
            }
            else if (rarity == Values.rarityUncommon)
            {
                glowImg.color = Color.blue;
            }
            else if (rarity == Values.rarityRare)
            {
                glowImg.color = new Color(1, 0, 1, 1);
            }
            else if (rarity == Values.rarityLegendary)
            {
                glowImg.color = Color.yellow;
            }
            else
            {
                glowImg.color = Color.black;
            }
        }
    }

}
