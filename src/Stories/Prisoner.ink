INCLUDE Globals.ink
~ Prisoner = 1
Psst! Over here, behind the bars. #Guard #Prisoner
{Washed:You smell of soap now.|Phew, you need a wash.} #Prisoner
* {PrisonerInv == "Lockpick"} [Trade a coin for the lockpick]
    ~ PrisonerInv = "Coin"
    ~ PonV = 1
    A coin! The lockpick is yours. Don't tell the boss. #Prisoner
* [Ask where to wash]
    ~ Washed = 1
    I found a tap and scrubbed up. #Hero
- Good luck out there. #Prisoner
-> END
