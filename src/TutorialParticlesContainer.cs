/*
 * Singleton holding scene references to the tutorial indicator transforms, set in the inspector;
 * Awake only runs the Singleton base setup.
 */
using UnityEngine;

public class TutorialParticlesContainer : Singleton<TutorialParticlesContainer>
{
	public Transform camIndicator;
	public Transform eq1Indicator;
	public Transform eq2Indicator;
	public Transform mapIndicator;
	public Transform scoreIndicator;
	public Transform skillIndicator;
	public Transform skillIndicatorFast;
	public Transform skillPlusIndicator;
	public Transform shopPriceIndicator;
	public Transform shopOpenIndicator;
	
	protected override void Awake()
	{
		base.Awake();
	}
}
