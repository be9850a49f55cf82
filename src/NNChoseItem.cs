/*
 * Shows items as buttons in a draggable grid. After a drag, the button nearest the grid's centre
 * in the XY plane is snapped to the centre. AddItem records an item's stats and builds its button,
 * which calls back here by method name. GetItem and SetCurrentItem look entries up by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NNChoseItem : MonoBehaviour
{
  public NNDraggableButton buttonPrefab;
  public UIGrid gridParent;
  public UIDraggablePanel dragPanel;
  public Transform gridCenter;
  public GameObject buyButton;
  public UILabel buyValue;
  /// <summary>
  /// Kept in add order; on equal distances CheckDrag keeps the earlier item.
  /// </summary>
  private List<NNChoseItem.Item> items = new List<NNChoseItem.Item>();
  public List<NNChoseItem.Item> testItems;
  public bool test;
  public NNGauge power;
  public NNGauge speed;
  public NNGauge armor;

  public void Start() => this.dragPanel.onDragFinished += new UIDraggablePanel.OnDragFinished(this.CheckDrag);

  /// <summary>
  /// Only centres the nearest button; no selection is reported from here.
  /// </summary>
  private void CheckDrag()
  {
    float nearest = -1f;
    NNChoseItem.Item item = null;
    for (int index = 0; index < this.items.Count; ++index)
    {
      Vector3 offset = this.items[index].draggableButton.transform.position - this.gridCenter.transform.position;
      offset.z = 0.0f;
      float magnitude = offset.magnitude;
      if (nearest < 0f || magnitude < nearest)
      {
        item = this.items[index];
        nearest = magnitude;
      }
    }
    if (item == null)
      return;
    item.draggableButton.GetComponent<CenterGrid>().Center();
  }

  public void AddItem(string name, Texture image, int armor, int power, int speed, int price)
  {
    NNChoseItem.Item item = new NNChoseItem.Item();
    item.name = name;
    item.image = image;
    item.armor = armor;
    item.power = power;
    item.speed = speed;
    item.price = price;
    GameObject gameObject = NGUITools.AddChild(this.gridParent.gameObject, this.buttonPrefab.gameObject);
    gameObject.name = name;
    NNDraggableButton button = gameObject.GetComponent<NNDraggableButton>();
    button.SetDecal(item.image);
    button.SetName(item.name);
    // Clicks arrive through the method name "ChooseItem" on this object.
    button.SetCallBack(this.gameObject, "ChooseItem");
    button.checkBoxRoot = this.gridParent.transform;
    button.GetComponent<CenterGrid>().centerTarget = this.gridCenter;
    item.draggableButton = button;
    this.items.Add(item);
  }

  public void SetColor(Color color)
  {
    foreach (NNChoseItem.Item item in this.items)
      item.draggableButton.SetColor(color);
  }

  private void ChooseDecal(GameObject go)
  {
    string name = go.name;
    NNCustomize.instance.ChooseDroid(name);
  }

  /// <summary>
  /// First item with that name, or null when none matches.
  /// </summary>
  public NNChoseItem.Item GetItem(string name) => this.items.Find((Predicate<NNChoseItem.Item>) (a => a.name == name));

  /// <summary>
  /// The name must belong to an added item, since a null result is dereferenced.
  /// </summary>
  public void SetCurrentItem(string name) => this.GetItem(name).draggableButton.GetComponent<CenterGrid>().Center();

  [Serializable]
  public class Item
  {
    public string name;
    public Texture image;
    public NNDraggableButton draggableButton;
    public int armor;
    public int power;
    public int speed;
    public int price;
    public bool bought;
  }
}
