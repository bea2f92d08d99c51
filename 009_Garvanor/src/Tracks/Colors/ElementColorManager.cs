/*
 * Keeps element colors consistent among registered clients that share a track id. Adding a client
 * merges its siblings' colors into it; if the new client is a provider, its own colors win and are
 * pushed to the siblings. Removing a provider makes the remaining siblings reset to the colors the
 * other providers still supply. The list is guarded by a lock, but most client callbacks run on a
 * copy outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Qualara.Collections.Generic;

namespace Garvanor.Tracks.Colors
{
    public class ElementColorManager
    {
        private readonly IList<IElementColorClient> clientsList;

        private readonly object lockerClients = new object();

        public ElementColorManager()
        {
            clientsList = new List<IElementColorClient>();
        }

        public void AddClient(IElementColorClient newClient)
        {
            if (newClient == null)
            {
                throw new ArgumentNullException("newClient");
            }
            IList<IElementColorClient> siblingClients = null;
            lock (lockerClients)
            {
                // Adding the same client twice throws.
                if (clientsList.Contains(newClient))
                {
                    throw new ArgumentException(string.Format("The client (of type {0}) has already been attached to a manager", newClient.GetType()), "newClient");
                }

                // The copy is taken before the add, so the siblings never include the new client.
                siblingClients = clientsList.ToList();
                clientsList.Add(newClient);
            }
            // Merging happens only when the new client has an id and at least one sibling shares
            // it.
            if (newClient.TrackModelId != null && siblingClients.Any(c => c.TrackModelId == newClient.TrackModelId))
            {
                // Example: siblings supply {A: red, B: blue} and the new provider has {B: green}.
                // allColors becomes {A: red}, the siblings receive {B: green}, and the new client
                // receives {A: red}.
                var allColors = CollectColorsFromClients(siblingClients.Where(c => c.TrackModelId == newClient.TrackModelId));
                if (newClient.IsColorProvider)
                {
                    var newClientColors = newClient.GetUsedColors();
                    foreach(var key in newClientColors.Keys)
                    {
                        allColors.Remove(key);
                    }
                    UpdateColorsForClients(siblingClients.Where(c => c.TrackModelId == newClient.TrackModelId), newClientColors);
                }

                newClient.UpdateColors(allColors);
            }
        }

        public void RemoveClient(IElementColorClient client)
        {
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }

            var removed = false;
            IList<IElementColorClient> siblingClients = null;
            lock (lockerClients)
            {
                removed = clientsList.Remove(client);
                siblingClients = clientsList.ToList();
            }
            // Nothing happens if the client was not in the list. Removing a non-provider leaves
            // the siblings' colors unchanged.
            if (removed && client.IsColorProvider)
            {
                if (client.TrackModelId != null && siblingClients.Any(c => c.TrackModelId == client.TrackModelId))
                {
                    var colors = CollectColorsFromClients(siblingClients.Where(c => c.TrackModelId == client.TrackModelId));

                    ResetColorsForClients(siblingClients.Where(c => c.TrackModelId == client.TrackModelId), colors);
                }
            }
        }

        /// <summary>
        /// Sent to every client, whatever its track id.
        /// </summary>
        public void ChangeElementColors(IDictionary<string, Color> newColors)
        {
            IList<IElementColorClient> clientsCopy = null;
            lock (lockerClients)
            {
                clientsCopy = clientsList.ToList();
            }
            UpdateColorsForClients(clientsCopy, newColors);
        }

        public IDictionary<string, Color> CollectColorsFromAllClients()
        {
            // Unlike the other paths, this one calls client methods while holding the lock.
            lock (lockerClients)
            {
                return CollectColorsFromClients(clientsList);
            }
        }

        private IDictionary<string, Color> CollectColorsFromClients(IEnumerable<IElementColorClient> clients)
        {
            var result = new Dictionary<string, Color>();
            foreach (var client in clients)
            {
                if (client.IsColorProvider)
                {
                    foreach (var pair in client.GetUsedColors())
                    {
                        // When providers share a key, the later one in the list wins.
                        result[pair.Key] = pair.Value;
                    }
                }
            }

            return result;
        }

        private void UpdateColorsForClients(IEnumerable<IElementColorClient> clients, IDictionary<string, Color> changedColors)
        {
            clients.ForEach(c => c.UpdateColors(changedColors));
        }

        private void ResetColorsForClients(IEnumerable<IElementColorClient> clients, IDictionary<string, Color> colors)
        {
            clients.ForEach(c => c.ResetColors(colors));
        }
    }
}
