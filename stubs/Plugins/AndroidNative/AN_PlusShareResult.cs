// Stand-in for Stan's Assets' AN_PlusShareResult (Android Native): the outcome of a Google+ share, as reported by the share callback.
public class AN_PlusShareResult
{
    public AN_PlusShareResult(bool isSucceeded)
    {
        IsSucceeded = isSucceeded;
    }

    public bool IsSucceeded { get; private set; }

}
