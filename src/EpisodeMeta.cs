/*
 * Groups an episode number and validity flag with the locations in that episode.
 */
using UnityEngine;
using System.Collections.Generic;
using Parse;

public class EpisodeMeta
{
    public int number;
    public int name;

    public bool isValid;

    public List<LocationMeta> locationsList = new List<LocationMeta>();
}
