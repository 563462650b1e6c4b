using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Spawns and drives every character in the world. GameWorld owns it and calls Update once the
/// world is loaded and LateUpdate every frame. Update keeps one villager per living person in
/// PeopleManager (spawning missing ones, despawning those whose person is gone) and then runs each
/// character; animals and birds are spawned on request by buildings.
/// </summary>
public class AIManager
{
    private const string VILLAGER_PREFAB_FOLDER = "Prefabs/Characters/";
    private const string ANIMAL_PREFAB_FOLDER = "Prefabs/Animals/";
    private const string BIRD_PREFAB = "Prefabs/Animals/Bird";

    private List<AICharacter> m_Characters = new List<AICharacter>();

    public AIManager()
    {
    }

    public void Update()
    {
        SyncVillagersWithPeople();

        // A copy, because a character may be despawned while the list is walked.
        List<AICharacter> characters = new List<AICharacter>(m_Characters);
        for (int i = 0; i < characters.Count; ++i)
        {
            AICharacter character = characters[i];
            if (character == null)
            {
                m_Characters.Remove(character);
                continue;
            }

            character.UpdateCharacter();
            if (character.IsExpired())
            {
                DespawnCharacter(character);
            }
        }
    }

    public void LateUpdate()
    {
        for (int i = 0; i < m_Characters.Count; ++i)
        {
            if (m_Characters[i] != null)
            {
                m_Characters[i].LateUpdateCharacter();
            }
        }
    }

    public AICharacter SpawnAnimal(string id, Building building)
    {
        AICharacter animal = Spawn(ANIMAL_PREFAB_FOLDER + id, building.GetAnimalAIPos());
        animal.InitAnimal(building);
        return animal;
    }

    public AICharacter SpawnBird(Vector3 position)
    {
        AICharacter bird = Spawn(BIRD_PREFAB, position);
        bird.InitBird();
        return bird;
    }

    /// <summary>
    /// Removes a character this manager spawned; anything else (or a second call) is ignored.
    /// </summary>
    public void DespawnCharacter(AICharacter character)
    {
        if ((object)character == null || !m_Characters.Remove(character))
        {
            return;
        }

        if (character != null)
        {
            character.OnDespawn();
            Object.Destroy(character.gameObject);
        }
    }

    public void DespawnAllCharacters()
    {
        while (m_Characters.Count > 0)
        {
            DespawnCharacter(m_Characters[m_Characters.Count - 1]);
        }
    }

    private void SyncVillagersWithPeople()
    {
        List<PeopleManager.Person> people = GameWorld.GetInstance().GetPeopleManager().GetAllPeople();

        for (int i = m_Characters.Count - 1; i >= 0; --i)
        {
            AICharacter character = m_Characters[i];
            PeopleManager.Person person = character != null ? character.GetPerson() : null;
            if (person != null && (person.IsDead() || !people.Contains(person) || person.m_AICharacter != character))
            {
                DespawnCharacter(character);
            }
        }

        for (int i = 0; i < people.Count; ++i)
        {
            PeopleManager.Person person = people[i];
            if (person.m_AICharacter == null && !person.IsDead())
            {
                SpawnVillager(person);
            }
        }
    }

    /// <summary>
    /// New villagers appear by the camp fire (or the store, or the world origin). They start held
    /// for the tutorial until its build-menu lesson is done, otherwise idle.
    /// </summary>
    private AICharacter SpawnVillager(PeopleManager.Person person)
    {
        Building home = CampFire.GetInstance();
        if (home == null)
        {
            home = Store.GetInstance();
        }
        Vector3 position = home != null ? home.GetLocationForAIToVisit() : Vector3.zero;
        position += new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f));

        AICharacter villager = Spawn(VILLAGER_PREFAB_FOLDER + person.GetCharacterType(), CharacterStateAtBuilding.OnGround(position));

        bool heldForTutorial = GameConfig.TUTORIAL_ENABLED && !QuestManager.Instance().IsTutorialQuestComplete("TutorialBuildMenu");
        villager.InitVillager(person, heldForTutorial ? typeof(CharacterStateTutorial) : typeof(CharacterStateIdle));
        return villager;
    }

    /// <summary>
    /// Instantiates the prefab at path (a blank object when there is none) and makes sure it has an
    /// AICharacter.
    /// </summary>
    private AICharacter Spawn(string path, Vector3 position)
    {
        GameObject prefab = Resources.Load(path) as GameObject;
        GameObject spawned = prefab != null ? Object.Instantiate(prefab) : new GameObject(path);
        spawned.transform.position = position;

        AICharacter character = spawned.GetComponent<AICharacter>();
        if (character == null)
        {
            character = spawned.AddComponent<AICharacter>();
        }
        m_Characters.Add(character);
        return character;
    }
}
