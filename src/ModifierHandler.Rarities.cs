/*
 * Sets each modifier's rarity to its weight's share of its own list's total weight.
 */
using UnityEngine;

public partial class ModifierHandler : MonoBehaviour
{
  private void CalculateModifierRarities(WeightedList<ItemModifier>[] list)
  {
    for (int index = 0; index < list.Length; ++index)
    {
      foreach (ItemModifier current in list[index])
      {
        // The shared empty modifier is skipped by identity and gets no rarity.
        if (!object.ReferenceEquals(current, this.emptyModifier))
          current.SetItemRarity(list[index].GetWeight(current) / list[index].GetWeightSum());
      }
    }
  }
}
