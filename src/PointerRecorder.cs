/*
 * Persistent singleton that records pointer input for later replay data. Pressing R toggles
 * recording. While recording, RecordEvent appends each phase and position with its time since
 * recording started. Stopping writes the whole list as JSON to pointer.rec under
 * Application.dataPath.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.XPath;
using Pathfinding.Serialization;
using Pathfinding.Serialization.JsonFx;

public class PointerRecorder : PersistentSingleton<PointerRecorder> 
{
    /// <summary>
    /// Null until StartRecording runs. RecordEvent returns early before that, so the list is never
    /// touched while not recording.
    /// </summary>
    List<PointerEvent> pointerEvents;
    float startTime;
    bool isRecording = false;

    void Update()
    {
        if (!isRecording && Input.GetKeyDown(KeyCode.R))
        {
            StartRecording();
        }
        else if (isRecording && Input.GetKeyDown(KeyCode.R))
        {
            StopRecording();
        }
    }

    public void StartRecording()
    {
        startTime = Time.time;
        // Starting again replaces the list, discarding events that were never saved.
        pointerEvents = new List<PointerEvent>();
        isRecording = true;
    }

    public void StopRecording()
    {
        isRecording = false;
        Save();
    }

    public void RecordEvent(PointerPhase phase, Vector2 position)
    {
        if (!isRecording) return;
        // Times are relative to StartRecording: a start at 12.0 s and an event at 12.5 s store
        // 0.5.
        pointerEvents.Add(new PointerEvent(phase, position, Time.time - startTime));
    }

    public void Save()
    {
        var settings = new JsonWriterSettings();
        settings.PrettyPrint = false;
        
        StringBuilder b = new StringBuilder();
        
        settings.AddTypeConverter(new global::Pathfinding.Serialization.VectorConverter());
        settings.AddTypeConverter(new global::Pathfinding.Serialization.UnityObjectConverter());
        settings.AddTypeConverter(new global::Pathfinding.Serialization.IdConverter());
        settings.AddTypeConverter(new global::Pathfinding.Serialization.IdKeyValuePairConverter());
        
        JsonWriter jsonWriter = new JsonWriter(b, settings);
        
        jsonWriter.Write(pointerEvents);
        // StreamWriter with a path creates the file or overwrites an existing one, so each save
        // replaces the previous recording.
        var file = new StreamWriter(Application.dataPath+"/pointer.rec");
        file.WriteLine(b.ToString());
        file.Close();

    
    }

}
