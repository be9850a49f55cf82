/*
 * Runs the carousel for one clothing type. Awake adds a clear entry first, and AddClothing adds
 * one locked, priced button per clothing. A finished drag or a click leads to ChooseClothing. An
 * unlocked choice is put on through CustomiseManager, while a locked one shows the buy button and
 * price, and the bonus gauges show the chosen clothing's bonuses. SetClothingLocked and
 * BuySelected unlock entries after a purchase, and SelectClothing moves the highlight and
 * centering.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NNClothingPanel : MonoBehaviour
{
  public ClothingAttachment.Type clothingType;
  public NNDraggableButton buttonPrefab;
  public NNDraggableButton clearButtonPrefab;
  public UIGrid gridParent;
  public UIDraggablePanel dragPanel;
  public Transform gridCenter;
  public GameObject buyButton;
  public UILabel priceLabel;
  public List<NNClothingPanel.BonusGauge> bonusGauges;
  /// <summary>
  /// The clear entry is added first in Awake, so clothing entries follow it in add order.
  /// </summary>
  private List<NNClothingPanel.ClothingButton> buttons = new List<NNClothingPanel.ClothingButton>();
  private NNClothingPanel.ClothingButton clearButton;
  /// <summary>
  /// The clothing last chosen. It stays null while the clear entry is chosen.
  /// </summary>
  private Clothing selected;
  /// <summary>
  /// Holds the highlighted entry so its highlight can be removed on the next selection.
  /// </summary>
  private NNClothingPanel.ClothingButton selectedButton;

  /// <summary>
  /// Must run before AddClothing, so the clear entry exists and is first in the list.
  /// </summary>
  public void Awake()
  {
    this.dragPanel.onDragFinished += new UIDraggablePanel.OnDragFinished(this.CheckDrag);
    this.clearButton = new NNClothingPanel.ClothingButton();
    this.clearButton.draggableButton = NGUITools.AddChild(this.gridParent.gameObject, this.clearButtonPrefab.gameObject).GetComponent<NNDraggableButton>();
    this.clearButton.draggableButton.name = "00 CLEAR";
    this.clearButton.draggableButton.SetCallBack(this.gameObject, "ChooseClothing");
    this.clearButton.draggableButton.GetComponent<CenterGrid>().centerTarget = this.gridCenter;
    this.clearButton.draggableButton.checkBoxRoot = this.gridParent.transform;
    this.buttons.Add(this.clearButton);
  }

  /// <summary>
  /// Picks the entry nearest the grid centre in the XY plane, keeping the earlier one on a tie,
  /// then centres it and treats it as a click.
  /// </summary>
  private void CheckDrag()
  {
    float num = -1f;
    NNClothingPanel.ClothingButton clothingButton = (NNClothingPanel.ClothingButton) null;
    for (int index = 0; index < this.buttons.Count; ++index)
    {
      Vector3 vector3 = this.buttons[index].draggableButton.transform.position - this.gridCenter.transform.position;
      vector3.z = 0.0f;
      float magnitude = vector3.magnitude;
      if ((double) num < 0.0 || (double) magnitude < (double) num)
      {
        clothingButton = this.buttons[index];
        num = magnitude;
      }
    }
    if (clothingButton == null)
      return;
    clothingButton.draggableButton.GetComponent<CenterGrid>().Center();
    this.ChooseClothing(clothingButton.draggableButton.gameObject);
  }

  public void AddClothing(Clothing clothing)
  {
    NNClothingPanel.ClothingButton obj = new NNClothingPanel.ClothingButton();
    obj.name = clothing.baseName;
    obj.clothing = clothing;
    GameObject gameObject = NGUITools.AddChild(this.gridParent.gameObject, this.buttonPrefab.gameObject);
    gameObject.name = clothing.baseName;
    NNDraggableButton component = gameObject.GetComponent<NNDraggableButton>();
    NNDraggableButton draggableButton = obj.draggableButton = component;
    draggableButton.SetDecal(clothing.icon);
    draggableButton.SetName(obj.name);
    // The diamond cost is shown as plain text while the entry is locked.
    draggableButton.SetPrice(string.Empty + (object) clothing.diamondCost);
    draggableButton.SetLocked(true);
    draggableButton.SetSelected(false);
    draggableButton.SetCallBack(this.gameObject, "ChooseClothing");
    draggableButton.GetComponent<CenterGrid>().centerTarget = this.gridCenter;
    draggableButton.checkBoxRoot = this.gridParent.transform;
    this.buttons.Add(obj);
  }

  public void SetClothingLocked(Clothing clothing, bool locked)
  {
    // The clothing must have been added, or the null result is dereferenced.
    NNClothingPanel.ClothingButton clothingButton = this.buttons.Find((Predicate<NNClothingPanel.ClothingButton>) (a => (UnityEngine.Object) a.clothing == (UnityEngine.Object) clothing));
    clothingButton.unlocked = !locked;
    clothingButton.draggableButton.SetLocked(locked);
    if (locked)
      clothingButton.draggableButton.SetPrice(string.Empty + (object) clothing.diamondCost);
    else
      clothingButton.draggableButton.SetPrice((string) null);
    // The buy button only follows the lock state of the currently chosen clothing.
    if (!((UnityEngine.Object) clothingButton.clothing == (UnityEngine.Object) this.selected))
      return;
    NGUITools.SetActive(this.buyButton.gameObject, locked);
  }

  private void ChooseClothing(GameObject go)
  {
    NNClothingPanel.ClothingButton clothingButton = this.buttons.Find((Predicate<NNClothingPanel.ClothingButton>) (a => (UnityEngine.Object) a.draggableButton.gameObject == (UnityEngine.Object) go));
    // A null lookup, the clear entry or reselecting the current clothing falls through to clearing
    // the selection and taking off what is worn of this type.
    if (clothingButton != null && (bool) (UnityEngine.Object) clothingButton.clothing && (UnityEngine.Object) clothingButton.clothing != (UnityEngine.Object) this.selected)
    {
      this.selected = clothingButton.clothing;
      if ((UnityEngine.Object) this.selected == (UnityEngine.Object) null)
      {
        this.SelectClothing((Clothing) null);
      }
      else
      {
        if (clothingButton.unlocked)
        {
          NGUITools.SetActive(this.buyButton.gameObject, false);
          this.SelectClothing(clothingButton.clothing);
          CustomiseManager.instance.ChooseClothing(clothingButton.clothing.baseName);
        }
        else
        {
          NGUITools.SetActive(this.buyButton.gameObject, true);
          this.priceLabel.text = string.Empty + (object) clothingButton.clothing.diamondCost;
        }
        for (int index = 0; index < this.bonusGauges.Count; ++index)
        {
          // Gauges run from 100 to 200, with 100 meaning no bonus. For example, a bonus of 20 sets
          // the gauge to 120.
          int bonus = 100 + clothingButton.clothing.GetBonus(this.bonusGauges[index].bonusType);
          this.bonusGauges[index].gauge.Set(bonus, 100, 200);
        }
      }
    }
    else
    {
      this.selected = (Clothing) null;
      this.SelectClothing((Clothing) null);
      CustomiseManager.instance.ClearClothing(this.clothingType);
    }
  }

  /// <summary>
  /// Moves the highlight and centering only, without changing selected. Null chooses the clear
  /// entry and resets every gauge to 100, and a clothing is matched to its entry by baseName.
  /// </summary>
  public void SelectClothing(Clothing c)
  {
    if ((UnityEngine.Object) c == (UnityEngine.Object) null)
    {
      NGUITools.SetActive(this.buyButton.gameObject, false);
      if (this.selectedButton != null)
        this.selectedButton.draggableButton.SetSelected(false);
      this.selectedButton = this.clearButton;
      this.selectedButton.draggableButton.SetSelected(true);
      this.selectedButton.draggableButton.GetComponent<CenterGrid>().Center();
      for (int index = 0; index < this.bonusGauges.Count; ++index)
        this.bonusGauges[index].gauge.Set(100, 100, 200);
    }
    else
    {
      Debug.Log((object) ("SELECT CLOTHING: " + (object) c));
      NNClothingPanel.ClothingButton clothingButton = this.buttons.Find((Predicate<NNClothingPanel.ClothingButton>) (a => a.name == c.baseName));
      if (this.selectedButton != null)
        this.selectedButton.draggableButton.SetSelected(false);
      this.selectedButton = clothingButton;
      this.selectedButton.draggableButton.SetSelected(true);
      this.selectedButton.draggableButton.GetComponent<CenterGrid>().Center();
    }
  }

  /// <summary>
  /// selected must be set. The entry is unlocked only when CustomiseManager reports that the
  /// purchase succeeded.
  /// </summary>
  public void BuySelected()
  {
    if (CustomiseManager.instance.BuyInventoryItem(this.selected.baseName))
      this.SetClothingLocked(this.selected, false);
  }

  [Serializable]
  public class ClothingButton
  {
    public string name;
    public Clothing clothing;
    public bool unlocked;
    public NNDraggableButton draggableButton;
  }

  [Serializable]
  public class BonusGauge
  {
    public NNGauge gauge;
    public CustomiseManager.BonusType bonusType;
  }
}
