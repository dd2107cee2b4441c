/*
 * An ability-cast verb that is available only when its ability is enabled for the pawn.
 */
using VFECore.Abilities;

namespace ScaledWorld.Abilities;

public class Verb_CastAbility_Animal : Verb_CastAbility
{
    public override bool Available()
    {
        return ability.IsEnabledForPawn(out _) && base.Available();
    }
}
