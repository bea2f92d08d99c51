/*
 * Represents an unordered link between two plates, each side optionally carrying a track and its
 * track model. The constructor stores the pair in a fixed order by plate hash code, so links built
 * from (a, b) and (b, a) hold the same fields. Equality and hashing are symmetric as well.
 * Assigning a track also refreshes the matching model field, while the second constructor sets
 * models without tracks. Status properties report whether both sides are loaded, ready, visible or
 * valid, and AutoMode is true when neither side has a model.
 */
using System;
using LandaNor.EngineLib;
using JetBrains.Annotations;
using Garvanor.Elements;
using Garvanor.Elements.Tracks;
using Garvanor.Tracks;

namespace Garvanor.Controls.Stage {

  public class PlateLink :
    IEquatable<PlateLink>,
    ICloneable
  {

    [NotNull]
    public readonly Plate FromPlate;
    [NotNull]
    public readonly Plate ToPlate;
    
    private Track _fromTrack;
    public Track FromTrack {
      get { return _fromTrack; }
      set {
        _fromTrack = value;
        FromTrackModel = value?.Model;
      }
    }

    private Track _toTrack;
    public Track ToTrack {
      get { return _toTrack; }
      set {
        _toTrack = value;
        ToTrackModel = value?.Model;
      }
    }

    public TrackModel FromTrackModel = null;
    public TrackModel ToTrackModel = null;

    /// <summary>
    /// When the two hash codes are equal, the else branch runs, so the stored order then follows
    /// the argument order reversed.
    /// </summary>
    public PlateLink(Plate fromPlate, Plate toPlate, Track fromTrack = null, Track toTrack = null) {
      // Making sure we have a canonical order (by hash code)
      if(fromPlate.GetHashCode() < toPlate.GetHashCode()) {
        FromPlate = fromPlate;
        ToPlate = toPlate;
        FromTrack = fromTrack;
        ToTrack = toTrack;
      }
      else {
        FromPlate = toPlate;
        ToPlate = fromPlate;
        // Tracks are swapped along with the plates so that each track stays with its own plate.
        FromTrack = toTrack;
        ToTrack = fromTrack;
      }
    }

    /// <summary>
    /// The chained call assigns null tracks through the setters, which also null both models, so
    /// the given models are assigned afterwards; they are not reordered with the plates.
    /// </summary>
    public PlateLink(Plate fromPlate, Plate toPlate, TrackModel fromTrackModel, TrackModel toTrackModel)
    :this(fromPlate, toPlate, (Track)null, (Track)null)
    {
      FromTrackModel = fromTrackModel;
      ToTrackModel = toTrackModel;
    }

    /// <summary>
    /// This reads only the model fields, so it can be true with no Track objects, for example after
    /// the model-based constructor.
    /// </summary>
    public bool BothTracksLoaded {
      get {
        if(FromTrackModel == null || ToTrackModel == null) return false;
        if(!FromTrackModel.IsLoaded) return false;
        if(!ToTrackModel.IsLoaded) return false;
        return true;
      }
    }

    public bool BothTracksReady {
      get {
        if(FromTrack == null || ToTrack == null) return false;
        return FromTrack.IsReady && ToTrack.IsReady;
      }
    }

    public bool BothTracksVisible {
      get {
        if(FromTrack == null || ToTrack == null) return false;
        return FromTrack.IsVisible && ToTrack.IsVisible;
      }
    }

    public bool BothTracksValid {
      get { 
        // TrackId is nullable, so Value is read only after each null check has passed.
        if(FromTrackModel != null && FromTrackModel.TrackId != null 
          && FromTrackModel.TrackId.Value.IsValid
          && ToTrackModel != null && ToTrackModel.TrackId != null
          && ToTrackModel.TrackId.Value.IsValid){
          return true;
        }
        return false;
      }
    }
    public override string ToString() {
      return FormatPlate(FromPlate, FromTrack) + "--" + FormatPlate(ToPlate, ToTrack);
    }

    private static string FormatPlate(Plate plate, Track track) {
      // A plate without a MapItem shows its name; otherwise it shows as
      // [accession.mapname:maptype], with "null" when the plate has no model.
      string plateStr = 
        plate.MapItem == null ? 
         plate.Name : 
         $"[{plate.MapItem.MapSetAccession}.{plate.MapItem.MapName}:{(plate.Model == null ? "null" : plate.Model.MapType.ToString())}]"
        ;
      if(track != null){
        plateStr = "[" + plateStr;
        plateStr += (" tr " + track.Name);
        if(track.Model == null){
          plateStr += " no model";
        }
        else {
          if(track.Model.TrackId != null){
            plateStr += ("." + track.Model.TrackId.Value.ToString());
          }
          plateStr += (" model is " + (track.Model.IsLoaded ? "loaded": "NOT loaded"));
        }
        plateStr += "]";
      }
      return plateStr;
    }
    
    public bool Equals(PlateLink other) {
      if(other == null) return false;
      // This is a reference comparison, since PlateLink defines no == operator.
      if(this == other) return true;
      return
        (FromPlate.Equals(other.FromPlate) && ToPlate.Equals(other.ToPlate)) ||
        (FromPlate.Equals(other.ToPlate) && ToPlate.Equals(other.FromPlate));
    }

    public override bool Equals(object obj) {
      if(obj == null) return false;
      if(this == obj) return true;
      if(obj.GetType() != GetType()) return false;
      return Equals((PlateLink)obj);
    }

    /// <summary>
    /// Addition gives the same result in either plate order, which keeps the hash consistent with
    /// the order-insensitive Equals.
    /// </summary>
    public override int GetHashCode() {
        return FromPlate.GetHashCode() + ToPlate.GetHashCode();
    }

    /// <summary>
    /// Indicates weak equality
    /// </summary>
    public bool Matches(Plate plate, Track track) {
      // Any plate match by reference succeeds, whatever track is passed.
      if(FromPlate == plate || ToPlate == plate) return true;
      if(FromTrack != null && FromTrack == track) return true;
      return track != null && (FromTrack == track || ToTrack == track);
    }

    /// <summary>
    /// Each endpoint of other only has to match some endpoint here, so both may match the same
    /// side.
    /// </summary>
    public bool Matches(PlateLink other) {
      return
        Matches(other.FromPlate, other.FromTrack) &&
        Matches(other.ToPlate, other.ToTrack);
    }

    public bool Matches(Plate fromPlate, Plate toPlate) {
      return
        (FromPlate == fromPlate && ToPlate == toPlate) ||
        (FromPlate == toPlate && ToPlate == fromPlate);
    }

    /// <summary>
    /// Indicate if we are in Auto mode, where we auto-generate
    /// the track models between the two plates
    /// </summary>
    public bool AutoMode => FromTrackModel == null && ToTrackModel == null;

    public object Clone() {
      // The copy is shallow, so plates, tracks and models are shared with the original.
      return this.MemberwiseClone();
    }
  }
}
