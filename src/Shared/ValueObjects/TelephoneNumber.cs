/*
 * A telephone number, kept as text; a protobuf contract so that it crosses the wire in a command.
 */
using ProtoBuf;

namespace Weltetor.Wildcat.Shared.ValueObjects;

[ProtoContract(SkipConstructor = true)]
public class TelephoneNumber
{
    public TelephoneNumber(string value)
    {
        Value = value;
    }

    [ProtoMember(1)]
    public string Value { get; private set; }

    public override string ToString() => Value;
}
