/*
 * Implements IAudioEntity with empty bodies, so an object can carry an audio entity whose play and
 * copy calls are silently ignored.
 */
using UnityEngine;

/// <summary>
/// Pusty komponent zwrac?cy tylko puste wywo?ania.
/// </summary>
public class AudioEntityEmpty : MonoBehaviour, IAudioEntity
{
	#region IAudioEntity implementation

	/// <summary>
	/// This member is implemented explicitly, so it can be called only through an IAudioEntity
	/// reference.
	/// </summary>
	void IAudioEntity.PlaySpecialEvent(AudioEvent audioEvent)
	{
	}
	
	#endregion
	
	#region IAudioEntity implementation

	public void PlayAttack()
	{
	}
	
	#endregion

	#region IAudioEntity implementation

	public void PlayCast()
	{
	}
	
	#endregion

	#region IAudioEntity implementation

	public void PlayDeath()
	{
	}

	public void PlayCommand()
	{
	}
	
	#endregion
	
	#region IAudioEntity implementation

	public void PlayTeleport()
	{
	}
	
	#endregion
	
	#region IAudioEntity implementation

	public void PlaySimpleShoot()
	{
	}
	
	#endregion	
	
    #region IAudioEntity implementation

    public void CopyDataTo(AudioEntity entity)
    {
    }

    #endregion
}
