/*
 * Fills one player entry, naming its GameObject after the player and tinting both label and
 * background by the name's prefix.
 */
using UnityEngine;

public class NNIRCPlayer : MonoBehaviour
{
    public string playerName;
    public UILabel label;
    public UISprite bg;
    public Color quidam;
    public Color inGame;
    public Color coop;

    public void Setup(string _playerName)
    {
        playerName = _playerName;
        label.text = playerName;
        name = _playerName;

        Color toUse = quidam;
        // "mcd_" picks inGame, "coop_" picks coop, and any other name keeps quidam; for example
        // "coop_x" gets coop.
        if (playerName.StartsWith("mcd_"))
        {
            toUse = inGame;
        }
        if (playerName.StartsWith("coop_"))
        {
            toUse = coop;
        }

        label.color = bg.color = toUse;

    }
}
