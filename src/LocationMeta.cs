/*
 * Describes one map location: its identifiers, title image, default lock, grid position and the
 * sublocations it contains.
 */
using UnityEngine;
using System.Collections.Generic;
using Parse;
using System;

public class LocationMeta
{
    public string id;
    public int pages;
    public string name;
    public int locationIdx;
    public int defaultLocked;
    public Uri imgUrl;                  // Title image
    public string imgName;
    public int posX;                   // idx x position
    public int posY;                   // idx y position
    public List<SubLocationMeta> subLocations = new List<SubLocationMeta>();
}
