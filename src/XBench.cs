/*
 * A distinct serializable kind of XItem with no members of its own.
 */
using System;

[Serializable]
public class XBench : XItem
{
}
