using UnityEngine;

public class LethoBaseAnimationEvents : HeroAnimationEvents
{
	//EVENTS
	//foot attack - base attack
	void LethoFootR(){}
	void LethoFootL(){}	
	
	void LethoSpawnSlash1(){}
	
	void LethoSpawnSlash2(){}			
}
