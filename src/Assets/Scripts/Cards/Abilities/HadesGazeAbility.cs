using UnityEngine;

public class HadesGazeAbility : DirectDamage 
{
    public override bool CanBePlayed
    {
        get
        {
            LaneSlot slot = card.container as LaneSlot;
            if (!slot) //How did you trash this without a container?
                return false;

            int index = slot.lane.nortecSlots.IndexOf(slot);

            // Slot 0 is too close. The card must sit in the second nortec slot or later.
            if (index < 1)  //This is not far enuf
                return false;

            return base.CanBePlayed;
        }
    }
}
