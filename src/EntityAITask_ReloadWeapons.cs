/// <summary>
/// Reloads an entity's weapons one step per tick. A dual-wielding entity reloads the primary first
/// and then the secondary. A single-weapon entity keeps a reload in progress going, or else
/// switches to some weapon that needs reloading and starts it. When nothing needs reloading the
/// task completes, and ProcessComplete switches back to the main weapon unless the entity is dual
/// wielding or zombified. Process returns false on every path.
/// </summary>
public class EntityAITask_ReloadWeapons : EntityAITask
{
  private Entity entity;

  public EntityAITask_ReloadWeapons(EntityAI ai)
      : base(ai) {
    taskType = AITask.reloadWeapons;
    entity = parentAI.entity;
  }

  public override string GetDescription() {
    return "Reloading";
  }

  public override bool Process() {
    if (entity.weapon == null) {
      return false;
    }

    if (entity.GetState(Entity.State.disarmed | Entity.State.unableToReload) || entity.incapacitated) {
      return false;
    }
    if (entity.dualWielding) {
      if (entity.weapon.NeedsReloading()) {
        entity.weapon.ProcessReload();
        return false;
      }
      if (entity.secondaryWeapon.NeedsReloading()) {
        entity.secondaryWeapon.ProcessReload();
        return false;
      }
    } else {
      if (entity.weapon.reloading) {
        entity.weapon.ProcessReload();
        return false;
      }
      Weapon weaponThatNeedsReloading = entity.GetAWeaponThatNeedsToBeReloaded();
      if (weaponThatNeedsReloading != null) {
        entity.SetCurrentWeapon(weaponThatNeedsReloading);
        entity.weapon.ProcessReload();
        return false;
      }
    }

    Complete();
    return false;
  }

  protected override EntityAITask ProcessComplete() {
    if (!entity.dualWielding && !entity.GetState(Entity.State.zombified)) {
      entity.SetCurrentWeapon(entity.mainWeapon);
    }
    return null;
  }
}
