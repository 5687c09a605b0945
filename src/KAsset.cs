/*
 * Identifies an asset by UUID and type with value equality, so equal assets collapse in hash sets,
 * and converts to and from a two-field JSON object.
 */
using System;
using WyrmTale;

public class KAsset
{
    public enum AssetType
    {
        Sprite,
        Sound,
        Gif
    }

    public AssetType assetType;
    public string UUID;

    public KAsset(string uuid, AssetType assetType)
    {
        UUID = uuid;
        this.assetType = assetType;
    }

    public override int GetHashCode()
    {
        // Equal assets share UUID and type, so their hashes match; the shift follows the type:
        // Sprite shifts the UUID hash left by 1, Sound by 2, Gif by 3.
        return UUID.GetHashCode() << (assetType.GetHashCode()+1);
    }

    public override bool Equals(object obj)
    {
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }
        KAsset compAsset = (KAsset)obj;
        return UUID.Equals(compAsset.UUID) && assetType == compAsset.assetType;
    }

    public static implicit operator JSON(KAsset asset)
    {
        JSON assetJSON = new JSON
        {
            ["Asset Type"] = asset.assetType.ToString(),
            ["Asset UUID"] = asset.UUID
        };
        return assetJSON;
    }

    public static explicit operator KAsset(JSON value)
    {
        // Reads the names the implicit conversion writes; Enum.Parse throws when the type text is
        // not a member name.
        AssetType assetType = (AssetType)Enum.Parse(typeof(AssetType), value.ToString("Asset Type"));
        KAsset asset = new KAsset(value.ToString("Asset UUID"), assetType);
        return asset;
    }
}
