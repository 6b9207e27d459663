// Each item the hero can hold has a knot named after its InkTags member.
VAR DIVERT = -> EnergyDrink
-> DIVERT

=== EnergyDrink ===
Glug, glug, glug.
Oops, most of it went down my shirt.
-> END

=== SoiledShirt ===
This shirt has seen better days.
-> END

=== Coin ===
Heads I win, tails I win.
-> END

=== Keycard ===
It opens the door to the boss's office.
-> END

=== Lockpick ===
Cells are no obstacle now.
-> END
