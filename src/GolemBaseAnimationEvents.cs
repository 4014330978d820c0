/*
 * Empty receivers, so the golem clips' animation events have a handler.
 */
using UnityEngine;

public class GolemBaseAnimationEvents : HeroAnimationEvents
{					
	void GolemFootR(){}
	
	void GolemFootL(){}	
	
	void GolemSpawnSlash1(){}
	
	void GolemSpawnSlash2(){}
}
