INCLUDE Globals.ink
~ Villain = 1
{Washed:So you finally washed. Speak.|Ugh, you stink. Go wash first.} #Villain
{PonV:My prisoner tells me you are generous.} #Villain
* [Give up]
    ~ EndGame = 1
    Then this is where your story ends. #Villain
* [Walk away]
    Not today. #Hero
- -> END
