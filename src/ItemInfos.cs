/*
 * Holds one item or hat entry read from the description data: numeric id, name, description and
 * shop text.
 */
using UnityEngine;

public class ItemInfos
{
    public int ItemID;
    public string Name;
    public string Description;
    public string ShopDescription;

    public ItemInfos(int id, string name, string desc, string shop_desc)
    {
        ItemID = id;
        Name = name;
        Description = desc;
        ShopDescription = shop_desc;
    }
}
