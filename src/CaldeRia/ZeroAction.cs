namespace CaldeRia
{
    /// <summary>
    /// Generic FSM action function thingy
    /// </summary>
    public delegate void ZeroAction();
}
