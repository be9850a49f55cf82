/*
 * Forms a tree of cable segments that switch to a powered material. At Awake each cable registers
 * itself by object name in a static lookup and attaches to its parent, and ResearchPod finds it
 * through Find with a "cable " prefix. Setting power on a cable refreshes its own material and
 * then its parent's, and the parent counts as lit when any direct child is powered.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ResearchPowerCable : MonoBehaviour {

    public ResearchPowerCable parentCable;
    private Material[] baseMaterials;
    private Material baseMaterial;
    public Material poweredMaterial;
    internal bool powered = false;
    private bool recursivePowered = false;
    private List<ResearchPowerCable> powerCables = new List<ResearchPowerCable>();

    static IDictionary<string, ResearchPowerCable> cableLookup = new Dictionary<string, ResearchPowerCable>();
    /// <summary>
    /// For example, Find("laser") looks up an object named "cable laser", and an unknown name gives
    /// null.
    /// </summary>
    public static ResearchPowerCable Find(string name) {
        if (cableLookup.ContainsKey("cable " + name)) {
            return cableLookup["cable " + name];
        }
        return null;
    }

    /// <summary>
    /// The shared materials are saved so an unpowered cable can be restored. A later object with
    /// the same name replaces the earlier entry in the lookup.
    /// </summary>
    void Awake() {
        this.baseMaterials = renderer.sharedMaterials;
        if (parentCable) parentCable.AddChildCable(this);
        cableLookup[name] = this;
    }

    public void AddChildCable(ResearchPowerCable cable) {
        powerCables.Add(cable);
    }

    public void SetPowered(bool p) {
        powered = p;
        CheckMaterial();
        if (parentCable) parentCable.UpdatePower();
        UpdatePower();
    }

    /// <summary>
    /// Only the children's own powered flags count, so a child lit only through its own children
    /// does not light this cable.
    /// </summary>
    public void UpdatePower() {
        recursivePowered = false;
        for (var i = 0; i < powerCables.Count; i++) {
            if (powerCables[i].powered) {
                recursivePowered = true;
            }
        }
        CheckMaterial();
    }

    /// <summary>
    /// Slot 1 of the material array is swapped for the powered material, so the renderer needs at
    /// least two materials.
    /// </summary>
    void CheckMaterial() {
        if (powered || recursivePowered) {
            var materials = renderer.materials;
            materials[1] = poweredMaterial;
            renderer.materials = materials;
        }
        else {
            renderer.materials = baseMaterials;
        }
    }

}
