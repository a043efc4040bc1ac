/*
 * Caches image paths for the frames of three skills so they are looked up before use.
 * PreloadAllEquippedSkills checks the body items of the player's character and pet, and sends each
 * item whose template type is 35 to PreloadByBookId. That method maps the item id to a skill id
 * and paint type, and PreloadSkill then passes each frame name to ImgByName.getImagePath along
 * with ImgByName.hashImagePath. Unknown ids do nothing, and exceptions thrown in PreloadSkill or
 * in the scan are swallowed.
 */
using System;

public static class SkillAssetPreloader
{
    private static readonly int[] KameIndices = [0, 1, 2, 3, 4];
    private static readonly int[] LhcIndices = [0, 1, 2, 3, 4, 5, 6];
    private static readonly int[] MpbIndices = [0, 1, 2, 3, 4, 5, 6, 7];

    public static void PreloadSkill(short skillId, int typePaint)
    {
        try
        {
            // The chosen array sets how many frame names are built. For example, skill 25 with
            // typePaint 2 gives Skills_25_2_0 through Skills_25_2_6.
            int[] indices = skillId switch
            {
                24 => KameIndices,
                25 => LhcIndices,
                26 => MpbIndices,
                _ => null
            };
            if (indices == null) return;

            for (int i = 0; i < indices.Length; i++)
                ImgByName.getImagePath($"Skills_{skillId}_{typePaint}_{indices[i]}", ImgByName.hashImagePath);
        }
        catch (Exception) { }
    }

    public static void PreloadByBookId(int bookId)
    {
        short skillId = -1;
        int typePaint = 0;
        // Each skill has three item ids, for typePaint 0, 2 and 3. For example, 1480 gives skill
        // 26 with type 3, which preloads eight frames.
        switch (bookId)
        {
            case 1424: skillId = 24; typePaint = 0; break;
            case 1425: skillId = 24; typePaint = 2; break;
            case 1479: skillId = 24; typePaint = 3; break;
            case 1426: skillId = 26; typePaint = 0; break;
            case 1427: skillId = 26; typePaint = 2; break;
            case 1480: skillId = 26; typePaint = 3; break;
            case 1428: skillId = 25; typePaint = 0; break;
            case 1429: skillId = 25; typePaint = 2; break;
            case 1481: skillId = 25; typePaint = 3; break;
            default: return;
        }
        PreloadSkill(skillId, typePaint);
    }

    public static void PreloadAllEquippedSkills()
    {
        try
        {
            Char me = Char.myCharz();
            if (me?.arrItemBody != null)
            {
                for (int i = 0; i < me.arrItemBody.Length; i++)
                {
                    Item item = me.arrItemBody[i];
                    if (item?.template != null && item.template.type == 35)
                        PreloadByBookId(item.template.id);
                }
            }
            // The pet is scanned the same way as the player, so a book on both repeats the same
            // lookups.
            Char pet = Char.myPetz();
            if (pet?.arrItemBody != null)
            {
                for (int i = 0; i < pet.arrItemBody.Length; i++)
                {
                    Item item = pet.arrItemBody[i];
                    if (item?.template != null && item.template.type == 35)
                        PreloadByBookId(item.template.id);
                }
            }
        }
        catch (Exception) { }
    }
}
