/// <summary>
/// Lists animations whose values are distinct multiples of 100000, from 100000 to 1300000, so a
/// default-initialized value of 0 matches no member.
/// </summary>
public enum AnimationEnum
{
    VesUlti1 =      100000,
    VesUlti2 =      200000,
    TrollDash =     300000,
    LethoGarotteHit=400000,
    SaskiaCounterstrike=500000,
    ZoltanSpinning = 600000,
    IorvethVendetta = 700000,
    FilippaChanneling = 800000,
    TrollGroundHit = 900000,
    RocheCouterAttack = 1000000,
    RocheBrutalStrike = 1100000,
    YenGoldenCageExplosion = 1200000,
    TrollRessurect = 1300000
}
