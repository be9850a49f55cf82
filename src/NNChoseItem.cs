using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Swipe carousel of items; snapping to the nearest entry only centres it and does not choose it.
/// </summary>
public class NNChoseItem : MonoBehaviour
{
  public NNDraggableButton buttonPrefab;
  public UIGrid gridParent;
  public UIDraggablePanel dragPanel;
  public Transform gridCenter;
  public GameObject buyButton;
  public UILabel buyValue;
  private List<NNChoseItem.Item> items = new List<NNChoseItem.Item>();
  public List<NNChoseItem.Item> testItems;
  public bool test;
  public NNGauge power;
  public NNGauge speed;
  public NNGauge armor;

  public void Start() => this.dragPanel.onDragFinished += new UIDraggablePanel.OnDragFinished(this.CheckDrag);

  /// <summary>
  /// Same nearest-to-centre search as the robot carousel, ignoring z; empty list does nothing.
  /// </summary>
  private void CheckDrag()
  {
    float num = -1f;
    NNChoseItem.Item obj = (NNChoseItem.Item) null;
    for (int index = 0; index < this.items.Count; ++index)
    {
      Vector3 vector3 = this.items[index].draggableButton.transform.position - this.gridCenter.transform.position;
      vector3.z = 0.0f;
      float magnitude = vector3.magnitude;
      if ((double) num < 0.0 || (double) magnitude < (double) num)
      {
        obj = this.items[index];
        num = magnitude;
      }
    }
    if (obj == null)
      return;
    obj.draggableButton.GetComponent<CenterGrid>().Center();
  }

  public void AddItem(string name, Texture image, int armor, int power, int speed, int price)
  {
    NNChoseItem.Item obj = new NNChoseItem.Item();
    obj.name = name;
    obj.image = image;
    obj.armor = armor;
    obj.power = power;
    obj.speed = speed;
    obj.price = price;
    GameObject gameObject = NGUITools.AddChild(this.gridParent.gameObject, this.buttonPrefab.gameObject);
    gameObject.name = name;
    NNDraggableButton component = gameObject.GetComponent<NNDraggableButton>();
    component.SetDecal(obj.image);
    component.SetName(obj.name);
    component.SetCallBack(this.gameObject, "ChooseItem");
    component.checkBoxRoot = this.gridParent.transform;
    component.GetComponent<CenterGrid>().centerTarget = this.gridCenter;
    obj.draggableButton = component;
    this.items.Add(obj);
  }

  public void SetColor(Color color)
  {
    foreach (NNChoseItem.Item obj in this.items)
      obj.draggableButton.SetColor(color);
  }

  private void ChooseDecal(GameObject go)
  {
    string name = go.name;
    NNCustomize.instance.ChooseDroid(name);
  }

  /// <summary>
  /// Returns null when no item has that name.
  /// </summary>
  public NNChoseItem.Item GetItem(string name) => this.items.Find((Predicate<NNChoseItem.Item>) (a => a.name == name));

  /// <summary>
  /// Throws if the name was never added.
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
