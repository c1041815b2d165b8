namespace RockLeeMod.Survivors.Lee
{
    // Marks the gate technique states. LeeGateTechnique starts a tier's cooldown only once the
    // body's state machine has left every state carrying this mark.
    public interface ILeeTechnique
    {
    }
}
