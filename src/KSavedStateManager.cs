using System.Collections.Generic;
using UnityEngine;
using WyrmTale;

/// <summary>
/// Applies a saved project to the scene. The project text is one JSON object:
/// { "Objects": [object...], "System": object, "Camera": object, "Events": [sentence...] }.
/// Objects come first, so that the event phrases can find their objects by name.
/// </summary>
public class KSavedStateManager
{
    private static KSavedStateManager instance;

    public static KSavedStateManager GetInstance()
    {
        if (instance == null)
        {
            instance = new KSavedStateManager();
        }
        return instance;
    }

    /// <summary>
    /// True while a saved project is being applied.
    /// </summary>
    public bool IsLoading { get; private set; }

    public static void ConfigureEvents(string projectText, bool flag)
    {
        JSON project = new JSON();
        project.serialized = projectText;

        KSavedStateManager manager = GetInstance();
        KBaseEnviromentManager environment = KBaseEnviromentManager.GetInstance();
        manager.IsLoading = true;
        try
        {
            // An object already in the scene is looked up by name; any other one is created.
            // AddObjectToWorldFromJSON only builds the object, so its behaviours and values are
            // applied here in both cases.
            foreach (JSON objectJS in project.ToArray<JSON>("Objects"))
            {
                KSceneObject sceneObject = environment.GetObject(objectJS.ToString("Object Name")) as KSceneObject;
                if (sceneObject == null)
                {
                    sceneObject = environment.AddObjectToWorldFromJSON(objectJS);
                }
                environment.AddBehaviorsToObjectFromJSON(sceneObject, objectJS);
            }

            JSON systemJS = project.ToJSON("System");
            if (systemJS != null)
            {
                environment.ConfigureSystemObjectFromJSON(systemJS, environment.systemGameObject.GetComponent<KObject>());
            }
            JSON cameraJS = project.ToJSON("Camera");
            if (cameraJS != null)
            {
                environment.ConfigureSystemObjectFromJSON(cameraJS, Camera.main.GetComponent<KObject>());
            }

            // Sentences that are null, or that read back as null (an unsupported block), are left
            // out: DeserializeEvents would add them as they are.
            List<JSON> sentences = new List<JSON>();
            foreach (JSON sentenceJS in project.ToArray<JSON>("Events"))
            {
                if (sentenceJS != null && (KEventSentence)sentenceJS != null)
                {
                    sentences.Add(sentenceJS);
                }
            }
            KEventManager.GetInstance().DeserializeEvents(sentences.ToArray());
        }
        finally
        {
            manager.IsLoading = false;
        }
    }
}
