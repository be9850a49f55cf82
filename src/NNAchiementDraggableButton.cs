/*
 * Achievement row whose claim and padlock objects mirror its claimable state and whose prize label
 * shows the reward.
 */
using UnityEngine;

public class NNAchiementDraggableButton : NNDraggableButton {

	public bool claimed { set { claim.SetActive(value); } }
    private bool _claimable = false;
    /// <summary>
    /// Claim and padlock are always set to opposite states here.
    /// </summary>
    public bool claimable { get { return _claimable; } set { claim.SetActive(value); padlock.SetActive(!value); _claimable = value; } }

    public GameObject padlock;
    public GameObject claim;

    public UILabel claimPrize;


    public int claimValue { set { claimPrize.text = value.ToString(); } }

    public GameObject claimButton;

    private void UpdateClaim()
    {
        claim.SetActive(true);
    }

    private void Claim()
    {
		NNAchievement.instance.Claim(this);
        // Runs after the manager's Claim, which sets claimable to false and so hides claim; this
        // call shows claim again.
        UpdateClaim();
    }
}
