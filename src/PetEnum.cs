/// <summary>
/// Pet ids. The number is also the pet's sprite ("Block" + id) and its id in the "Pet" table and
/// in saved pet strings.
/// </summary>
public enum PetEnum
{
    None = 0,
    Pet_Anole1 = 1,
    Pet_Anole2 = 2,
    Pet_Anole3 = 3,
    Pet_Anole4 = 4,
    Pet_Anole5 = 5,
    Pet_Bear = 6,
    Pet_Octopus = 7,
    Pet_Rabbit = 8,
    Pet_Joke = 9,
    Pet_Goat = 10,
    Pet_Muscle = 11,
    Pet_ChallengeScore = 12,
    Pet_StepScore = 13,
}
