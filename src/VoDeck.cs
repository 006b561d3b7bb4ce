/*
 * Deals items from a deck list by a read index, reshuffling and restarting when the index passes
 * the end. Add puts randomness copies of each item into the deck and also records one per amount
 * in items. Until Shuffle runs, draws follow insertion order. Draw returns default(T) on an empty
 * deck.
 */
using System.Collections.Generic;
using UnityEngine;

public class VoDeck<T>
{
    List<T> items;
    List<T> deck;
    int index;
    /// <summary>
    /// The copies per added item; with randomness 3, Add(x, 2) puts 2 entries into items and 6 into
    /// deck.
    /// </summary>
    int randomness = 1;

    public bool removeDraws { get; set; }
    public int count { get { return deck.Count; } }

    public VoDeck(int randomness = 1)
    {
        this.randomness = randomness;
        items = new List<T>();
        deck = new List<T>();
    }
    
    public T Draw()
    {
        if(deck.Count == 0)
        {
            return default(T);
        }
        // A Remove can leave the read index at the end; reshuffle then, as after the last card.
        if (index >= deck.Count) Shuffle();
        // Draw a card.
        T item = deck[index];
        index++;
        if(removeDraws)
        {
            // The removed copy sits before the advanced index, so Remove steps index back, and the
            // next draw reads the element that slid into that place.
            Remove(item);
        }

        // Reshuffled if we hit the end.
        if (index >= deck.Count)
        {
            // Shuffle already resets index to 0.
            Shuffle();
            index = 0;
        }

        return item;
    }

    public void Add(T item, int amount = 1)
    {
        for(int i = 0; i < amount; i++)
        {
            items.Add(item);
            for(int j = 0; j < randomness; j++)
            {
                deck.Add(item);
            }
        }
    }

    public void AddRange(List<T> items)
    {
        foreach(T item in items)
        {
            Add(item, 1);
        }
    }

    public void AddToTop(T item, int amount = 1)
    {
        for (int i = 0; i < amount; i++)
        {
            // The copies go in at the read index, so the next Draws deal them.
            items.Insert(0, item);
            for (int j = 0; j < randomness; j++)
            {
                deck.Insert(index, item);
            }
        }
    }

    public void Remove(T item)
    {
        // IndexOf finds the first copy, and one copy is taken from each list.
        var removedAt = deck.IndexOf(item);

        if(removedAt == -1)
        {
            return;
        }

        items.Remove(item);
        deck.Remove(item);
        // Stepping back keeps index on the same next element after the list shifts left.
        if (removedAt < index)
        {
            index--;
        }
    }

    // Fisher Yates Shuffle useful for everything
    public void Shuffle()
    {
        int count = deck.Count;
        if (count == 0)
        {
            return;
        }
        while (count > 0)
        {
            count--;
            // Picks j from the positions 0 through count that are still unshuffled, then swaps it
            // into position count; a random value of exactly 1 still gives count.
            int j = Mathf.Min((int)Mathf.Floor(UnityEngine.Random.value * (count + 1)), count);
            T last = deck[count];
            deck[count] = deck[j];
            deck[j] = last;
        }
        index = 0;
    }

    public void PutBackAtBottom(T item)
    {
        // Moves the first copy of item to the end of deck; as in Remove, index steps back when that
        // copy sat before it.
        int at = deck.IndexOf(item);
        if (at != -1 && at < index) index--;
        deck.Remove(item);
        deck.Add(item);
    }

    public bool HasItem(T item)
    {
        return deck.Contains(item);
    }
}
