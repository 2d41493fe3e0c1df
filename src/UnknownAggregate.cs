/// <summary>
/// Wraps an integer id, exposed as Id and shown by ToString after "Unknown aggregate #".
/// </summary>
public struct UnknownAggregate
{
    public int Id { get { return _id; } }

    public UnknownAggregate(int id)
    {
        _id = id;
    }

    public override string ToString()
    {
        return string.Format("Unknown aggregate #{0}", _id);
    }

    int _id;
}
