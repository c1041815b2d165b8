/*
 * Builds a SkinDef whose renderer settings sit in a separate SkinDefParams, both created fresh on
 * each call and named from the skin's token, for example "X" and "XParams". Neither object is
 * added to the content pack here.
 */
using RoR2;
using UnityEngine;

namespace RockLeeMod.Modules
{
    public static class Skins
    {
        public static SkinDef CreateSkinDef(string skinNameToken, Sprite skinIcon, CharacterModel.RendererInfo[] rendererInfos, GameObject root)
        {
            SkinDefParams skinDefParams = ScriptableObject.CreateInstance<SkinDefParams>();
            skinDefParams.name = skinNameToken + "Params";
            skinDefParams.rendererInfos = rendererInfos;

            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinNameToken;
            skinDef.nameToken = skinNameToken;
            skinDef.icon = skinIcon;
            skinDef.rootObject = root;
            skinDef.skinDefParams = skinDefParams;
            return skinDef;
        }
    }
}
