/// <summary>
/// Declares three killing method values: Flatten, SawBlade and Fire, with Flatten at zero.
/// </summary>
public enum KillingMethods
{
	Flatten, SawBlade, Fire
}
