/// <summary>
/// Visual side of a tower: what every attacker shows (weapon effects, shot sounds, stun and blind).
/// </summary>
public class TowerVisual : AttackerVisual
{
}
