/// <summary>
/// Presents the pet unlocked last (the last of PetManager's new pets): its picture and name, with a
/// way to the pet list.
/// </summary>
public class UIUnlockPet : UIWindow
{
    private UISprite m_petBody;
    private UILabel m_petName;

    public override void OnCreate()
    {
        base.OnCreate();
        m_petBody = GetChildComponent<UISprite>("PetBody");
        m_petName = GetChildComponent<UILabel>("PetName");
        AddChildComponentMouseClick("OKBtn", () =>
        {
            AudioController.Play("Button");
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });
        AddChildComponentMouseClick("PetListBtn", () =>
        {
            AudioController.Play("Button");
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIPetList>());
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        PetManager pets = PetManager.Singleton;
        // With no new pet, the picture and name are switched off and the method returns early, so
        // their old sprite and text stay until a later showing has a pet.
        bool hasNewPet = pets.NewPets.Count > 0;
        m_petBody.gameObject.SetActive(hasNewPet);
        m_petName.gameObject.SetActive(hasNewPet);
        if (!hasNewPet)
        {
            return;
        }
        // Only the last entry of NewPets is shown; the list is only read here, so showing again
        // gives the same pet.
        PetEnum id = pets.NewPets[pets.NewPets.Count - 1];
        // The sprite name is "Block" plus the pet's enum number, e.g. a pet whose value is 3 uses
        // "Block3".
        m_petBody.spriteName = "Block" + (int)id;
        m_petName.text = pets.GetPetData(id).name;
    }
}
