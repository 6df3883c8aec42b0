/*
 * Plain record of one remote entry: type, key and value strings, all empty by default.
 */
using UnityEngine;

public class RemoteData
{
    public string       type =  string.Empty;
    public string       key =   string.Empty;
    public string       value = string.Empty;
}
