/// <summary>
/// Pairs a key string with an IV string as public fields.
/// </summary>
public struct AESCryptoKeys
{
    public string Key;
    public string IV;
}
