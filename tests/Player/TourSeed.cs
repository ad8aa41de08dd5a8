// Seeds the server stand-in's data folder with a tour in the shape its uploads leave there: files/<key> (+ <key>.type) and projects/<id>.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CaldaDor.DataModel;
using Newtonsoft.Json.Linq;
using RenraVo.SimpleUi.Util;
using UnityEngine;

public class TourSeed
{
    readonly string server, work;
    public readonly SlideContainer Tour = new SlideContainer { slides = new List<Slide>() };
    public readonly Slide Sheet;

    public TourSeed(string serverData)
    {
        server = serverData;
        work = Directory.CreateDirectory(Path.Combine(serverData, "..", "seed-" + Guid.NewGuid().ToString("N"))).FullName;
        Sheet = new Slide(Tour) { slideName = "Ground floor" };
        Sheet.setDefaultFloorplanSlideAttributes();
        Sheet.floorplanDetails.url = Sheet.thumbnailUrl = Put(Jpg(200, 100, Color.white), "image/jpeg");
        Tour.addSlide(Sheet);
    }

    // Stores bytes as the signed-URL upload does and gives the address the upload answers.
    public string Put(byte[] bytes, string type)
    {
        var key = Guid.NewGuid().ToString("N") + "." + (type == "image/jpeg" ? "jpg" : type.Substring(type.IndexOf('/') + 1));
        Directory.CreateDirectory(Path.Combine(server, "files"));
        File.WriteAllBytes(Path.Combine(server, "files", key), bytes);
        File.WriteAllText(Path.Combine(server, "files", key + ".type"), type);
        return "https://storage.googleapis.com/holo-files/" + key;
    }

    public static byte[] Jpg(int w, int h, Color c)
    {
        var t = new Texture2D(w, h);
        t.SetPixels(Enumerable.Repeat(c, w * h).ToArray());
        t.Apply();
        return t.EncodeToJPG();
    }

    // A 360 scene: a 2:1 photo of one colour, sliced as the capture app does and its slices uploaded; on the sheet at (x, y), or a time travel step of `of`.
    public Slide Scene(string name, Color c, float yawRad, float fov, float x, float y, DateTime time, Slide of = null)
    {
        var s = new Slide(Tour) { slideName = name };
        s.setDefault360SlideAttributes();
        s.setTimeStamp(time);
        var photo = new FileX(Path.Combine(work, name + ".jpg"));
        File.WriteAllBytes(photo.path, Jpg(1024, 512, c));
        var m = s.markerV3;
        m.setDefaultMarkerV3Attributes();
        m.name = photo.getFileName();
        m.originalImage = new OriginalImage();
        SphereSlicingUtils.sliceImageWithoutUpload(m.originalImage, photo, new FileX(Path.Combine(work, name)), packs => m.slices = packs);
        foreach (var p in m.slices)
        {
            p.sources = p.localSources.Select(f => Put(f.readAllBytes(), "image/jpeg")).ToList();
            p.localSources = null;
        }
        m.originImageUrl = Put(photo.readAllBytes(), "image/jpeg");
        m.thumbnail = s.thumbnailUrl = m.slices.Last().sources[0];
        m.onServer = true;
        s.camera = new SlideCam { fov = fov, rotation = new Float4(0, yawRad, 0, 0), position = new Float4(), center = new Float4() };
        if (of != null) of.addSlide(s);
        else
        {
            Sheet.addSlide(s);
            s.setPositionOnFp(new Float4(x, y, 0, 0), Sheet);
        }
        return s;
    }

    // An AR scene on the sheet: with a 2D marker image (uploaded), or with no marker.
    public Slide ArScene(string name, bool withMarker)
    {
        var s = new Slide(Tour) { slideName = name, slideType = Slide.SLIDE_TYPE_3D, sId = Slide.generateNewSlideId() };
        s.markerType = withMarker ? Slide.MARKER_2D : Slide.MARKER_NO_MARKER;
        if (withMarker)
        {
            s.markerUrl = Put(Jpg(64, 32, Color.black), "image/jpeg");
            s.origFile = name + ".jpg";
            s.markerWidth = 2; s.markerHeight = 1;
        }
        Sheet.addSlide(s);
        return s;
    }

    // A 2D image node (named after its command unless named) on the scene, or in a layer group, carrying a command.
    public Node Command(Slide scene, string cmd, HoloCommandValue value, string name = null, Node group = null)
    {
        var n = new Node { type = Node.TYPE_2D_IMAGE, displayName = name ?? cmd, storedOnServer = true, fileUrl = Put(Jpg(16, 16, Color.red), "image/jpeg"),
            position = new Float4(1, 0, 0, 0), scale = new Float4(1, 1, 1, 0), command = cmd == null ? null : new HoloCommand { name = cmd, value = value } };
        (group != null ? group.nodes : scene.nodes).Add(n);
        return n;
    }

    public Node Layer(Slide scene, string groupId)
    {
        var g = new Node { type = Node.TYPE_MODEL_GROUP, groupId = groupId, displayName = groupId, nodes = new List<Node>() };
        scene.nodes.Add(g);
        return g;
    }

    // Writes the .holo and the project record as an upload by owner leaves them; gives the .holo file.
    public string Save(string id, string name, long modifiedAt = 1000, string owner = "demo@example.com")
    {
        var holo = new FileX(Path.Combine(work, id + ".holo"));
        Tour.writeHoloFile(holo);
        var rec = new JObject
        {
            ["owner"] = owner, ["sharedWith"] = new JObject(), ["deleted"] = false, ["history"] = new JArray(),
            ["project"] = new JObject { ["name"] = name, ["fileUrl"] = Put(holo.readAllBytes(), "application/zip"), ["thumbnailUrl"] = Tour.slides[0].slideNodes[0].thumbnailUrl,
                ["accessLevel"] = "public", ["modifiedAt"] = modifiedAt, ["createdAt"] = modifiedAt, ["creatorId"] = owner, ["views"] = 0 },
        };
        Directory.CreateDirectory(Path.Combine(server, "projects"));
        File.WriteAllText(Path.Combine(server, "projects", id + ".json"), rec.ToString());
        return holo.path;
    }
}
