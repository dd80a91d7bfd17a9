namespace TelriRio
{
    public abstract partial class SC2CoreService
    {
    }
}
