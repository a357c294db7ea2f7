/*
 * Serializable holder pairing an account name with an account ID, both set only through the
 * constructor.
 */
using System;

[Serializable]
internal sealed class WandsIdData
{
    public string AccountName { get; private set; }
    public string AccountID { get; private set; }

    public WandsIdData(string name, string id)
    {
        AccountName = name;
        AccountID = id;
    }
}
