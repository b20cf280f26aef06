/*
 * Carries a ship's cleaned flags, one boolean per slot in array order.
 */
using HawkNetworking;

internal class SpaceMechanicJobShipCleaningPacket : IHawkMessage {
   public bool[] cleanedArray;

   /// <summary>
   /// No length is sent, so the receiver must allocate cleanedArray at the sender's length first; a
   /// null array reads nothing.
   /// </summary>
   public void Deserialize(HawkNetReader reader) {
      if (cleanedArray == null) {
         return;
      }
      for (int i = 0; i < cleanedArray.Length; i++) {
         cleanedArray[i] = reader.ReadBoolean();
      }
   }

   public void Serialize(HawkNetWriter writer) {
      if (cleanedArray == null) {
         return;
      }
      for (int i = 0; i < cleanedArray.Length; i++) {
         writer.Write(cleanedArray[i]);
      }
   }
}
