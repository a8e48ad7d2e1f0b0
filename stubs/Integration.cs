// Stand-in for the social platform's integration (sign-in, friends, payments), not the platform itself:
// nothing can be reached from here, and Init reports that.
public static class Integration
{
	public static void Init()
	{
		if (IntegrationCallbacks.OnConnectionFailed != null)
		{
			IntegrationCallbacks.OnConnectionFailed("the social platform cannot be reached");
		}
	}
}
