/*
 * Shows droids as buttons in a draggable grid and, after each drag, snaps to the droid nearest the
 * grid's centre and reports it to NNCustomize. AddDroid records a droid's stats and builds its
 * button, which later calls back here. GetDroid and SetCurrentDroid find entries by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NNChoseDroid : MonoBehaviour
{
  public NNDraggableButton buttonPrefab;
  public UIGrid gridParent;
  public UIDraggablePanel dragPanel;
  public Transform gridCenter;
  /// <summary>
  /// Kept in the order AddDroid was called, which decides ties in CheckDrag.
  /// </summary>
  private List<NNChoseDroid.Droid> droids = new List<NNChoseDroid.Droid>();
  public List<NNChoseDroid.Droid> testDroids;
  public bool test;
  public NNGauge power;
  public NNGauge speed;
  public NNGauge armor;

  public void Start() => this.dragPanel.onDragFinished += new UIDraggablePanel.OnDragFinished(this.CheckDrag);

  /// <summary>
  /// Distance is measured in the XY plane only. For example, buttons at 0.3 and 1.2 from the centre
  /// pick the first. Because the comparison is strict, an equal distance keeps the earlier droid,
  /// and an empty list picks nothing.
  /// </summary>
  private void CheckDrag()
  {
    float nearest = -1f;
    NNChoseDroid.Droid droid = null;
    for (int index = 0; index < this.droids.Count; ++index)
    {
      Vector3 offset = this.droids[index].draggableButton.transform.position - this.gridCenter.transform.position;
      offset.z = 0.0f;
      float magnitude = offset.magnitude;
      // A negative nearest marks that no distance has been recorded yet.
      if (nearest < 0f || magnitude < nearest)
      {
        droid = this.droids[index];
        nearest = magnitude;
      }
    }
    if (droid == null)
      return;
    droid.draggableButton.GetComponent<CenterGrid>().Center();
    NNCustomize.instance.ChooseDroid(droid.name);
  }

  public void AddDroid(
    string name,
    Texture image,
    int bagCapacity,
    int armor,
    int power,
    int speed,
    int price)
  {
    NNChoseDroid.Droid droid = new NNChoseDroid.Droid();
    droid.name = name;
    droid.image = image;
    droid.bagCapacity = bagCapacity;
    droid.armor = armor;
    droid.power = power;
    droid.speed = speed;
    droid.price = price;
    GameObject gameObject = NGUITools.AddChild(this.gridParent.gameObject, this.buttonPrefab.gameObject);
    gameObject.name = name;
    NNDraggableButton button = gameObject.GetComponent<NNDraggableButton>();
    button.SetDecal(droid.image);
    button.SetName(droid.name);
    // The button reports clicks by calling the method named "ChooseDroid" on this object.
    button.SetCallBack(this.gameObject, "ChooseDroid");
    button.checkBoxRoot = this.gridParent.transform;
    button.GetComponent<CenterGrid>().centerTarget = this.gridCenter;
    droid.draggableButton = button;
    this.droids.Add(droid);
  }

  public void SetColor(Color color)
  {
    foreach (NNChoseDroid.Droid droid in this.droids)
      droid.draggableButton.SetColor(color);
  }

  private void ChooseDecal(GameObject go)
  {
    string name = go.name;
    NNCustomize.instance.ChooseDroid(name);
  }

  /// <summary>
  /// Returns the first droid with that name, or null when none matches.
  /// </summary>
  public NNChoseDroid.Droid GetDroid(string name) => this.droids.Find((Predicate<NNChoseDroid.Droid>) (a => a.name == name));

  /// <summary>
  /// The name must belong to an added droid, since a null result is dereferenced.
  /// </summary>
  public void SetCurrentDroid(string name) => this.GetDroid(name).draggableButton.GetComponent<CenterGrid>().Center();

  [Serializable]
  public class Droid
  {
    public string name;
    public Texture image;
    public NNDraggableButton draggableButton;
    public int bagCapacity;
    public int armor;
    public int power;
    public int speed;
    public int price;
    public bool bought;
  }
}
