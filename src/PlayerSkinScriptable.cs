/*
 * Asset data for one player skin: name, animators and falling sprite, created from the asset menu.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "PlayerSkin")]
public class PlayerSkinScriptable : ScriptableObject
{
    public string name;
    public RuntimeAnimatorController animatorController;
    public RuntimeAnimatorController danceAnimatorController;
    public Sprite fallingSprite;
    
}
