 /// <summary>
 /// Brawler attack slots, grouped by the inline comments into ground, air, special and other.
 /// Values count up from zero with no gaps, so Attack_Air_N is 9, Special_N is 14 and Other is 22.
 /// </summary>
 public enum BrawlerAttackType
    {
        //Ground
        Attack_Jab1,
        Attack_Jab2,
        Attack_Jab3,
        Attack_Jab_Repeat,
        Attack_Jab_Special,
        Attack_Side,
        Attack_U,
        Attack_D,
        Attack_Sprint,

        //Air
        Attack_Air_N,
        Attack_Air_F,
        Attack_Air_B,
        Attack_Air_U,
        Attack_Air_D,

        //Special
        Special_N,
        Special_Side,
        Special_U,
        Special_D,
        Special_Air_N,
        Special_Air_Side,
        Special_Air_U,
        Special_Air_D,

        //Other
        Other,
        Enter_Rage,
        Combo_Breaker,
        Dash,
        Evade
    }
