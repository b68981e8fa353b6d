/*
 * Keeps one shared AI object per enemy type name, hands out AITickets through it, and counts how
 * many live tickets of each classification exist across all enemies. An enemy passes its current
 * ticket to RequestAction, which takes that ticket off its classification count, asks the type's
 * AI for a new ticket and counts the new one. AIDie takes a dying enemy's ticket off its count,
 * and Reset sets every count to zero. The counts let an AI limit how many enemies act the same way
 * at once, as MeleeAI does with offensive tickets.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Life_After_Death_Windows_Client
{
    public class AIController
    {
        /// <summary>
        /// Keyed by the name enemies pass to RequestAction and GetReactionTime; the number given to
        /// each AI is its reaction time.
        /// </summary>
        private Dictionary<string, EnemyAI> AITypes { get; set; }
        /// <summary>
        /// Each count is the number of enemies now holding a ticket of that classification, kept by
        /// pairing every decrement of an old ticket with an increment for its replacement.
        /// </summary>
        public int NumberOffensiveTicketsIssued { get; private set; }
        public int NumberDefensiveTicketsIssued { get; private set; }
        public int NumberEvasiveTicketsIssued { get; private set; }
        public int NumberNullTicketsIssued { get; private set; }
        public int NumberInvoluntaryTicketsIssued { get; private set; }

        public AIController()
        {
            AITypes = new Dictionary<string, EnemyAI>();
            AITypes.Add("Melee", new MeleeAI("Melee", 2000));
            AITypes.Add("Ranged", new RangedAI("Ranged", 2000));
            AITypes.Add("Heavy", new HeavyAI("Heavy", 3000));
            AITypes.Add("ShieldDude", new ShieldDudeAI("ShieldDude", 500));
            AITypes.Add("Dropship", new DropshipAI("Dropship", 1500));
            AITypes.Add("SawBot", new SawBotAI("SawBot", 1500));
            AITypes.Add("TortureBot", new TortureBotAI("TortureBot", 1500));
            AITypes.Add("MagmaBot", new MagmaBotAI("MagmaBot", 1500));
            AITypes.Add("CorruptedHeavy", new CorruptedHeavyAI("CorruptedHeavy", 1500));
            AITypes.Add("FinalBoss", new FinalBossAI("FinalBoss", 1500));
        }

        /// <summary>
        /// Without this call a dead enemy's ticket stays counted and can keep limiting the other
        /// enemies.
        /// </summary>
        public void AIDie(AITicket ticket, Enemy ai)
        {
            switch (ticket.Classification)
            {
                case AITicket.Null:
                    NumberNullTicketsIssued -= 1;
                    break;
                case AITicket.Involuntary:
                    NumberInvoluntaryTicketsIssued -= 1;
                    break;
                case AITicket.Evasive:
                    NumberEvasiveTicketsIssued -= 1;
                    break;
                case AITicket.Offensive:
                    NumberOffensiveTicketsIssued -= 1;
                    break;
                case AITicket.Defensive:
                    NumberDefensiveTicketsIssued -= 1;
                    break;
            }
        }

        public void Reset()
        {
            NumberDefensiveTicketsIssued = 0;
            NumberOffensiveTicketsIssued = 0;
            NumberEvasiveTicketsIssued = 0;
            NumberInvoluntaryTicketsIssued = 0;
            NumberNullTicketsIssued = 0;
        }

        /// <summary>
        /// Example: an enemy holding an Offensive ticket asks again and gets a Null one, so the
        /// offensive count drops by one and the null count rises by one. A classification outside
        /// the five cases is never counted.
        /// </summary>
        public AITicket RequestAction(string name, AITicket ticket, Enemy ai, GameTime gameTime)
        {
            //Decrement previous ticket type count
            switch (ticket.Classification)
            {
                case AITicket.Null:
                    NumberNullTicketsIssued -= 1;
                    break;
                case AITicket.Involuntary:
                    NumberInvoluntaryTicketsIssued -= 1;
                    break;
                case AITicket.Evasive:
                    NumberEvasiveTicketsIssued -= 1;
                    break;
                case AITicket.Offensive:
                    NumberOffensiveTicketsIssued -= 1;
                    break;
                case AITicket.Defensive:
                    NumberDefensiveTicketsIssued -= 1;
                    break;
            }

            // A NullReferenceException from the request yields a fresh AITicket that is not
            // counted, even though the old ticket was already taken off its count above.
            try
            {
                var returnTicket = AITypes[name].RequestSched(gameTime, ticket, ai);
                switch (returnTicket.Classification)
                {
                    case AITicket.Null:
                        NumberNullTicketsIssued += 1;
                        break;
                    case AITicket.Involuntary:
                        NumberInvoluntaryTicketsIssued += 1;
                        break;
                    case AITicket.Evasive:
                        NumberEvasiveTicketsIssued += 1;
                        break;
                    case AITicket.Offensive:
                        NumberOffensiveTicketsIssued += 1;
                        break;
                    case AITicket.Defensive:
                        NumberDefensiveTicketsIssued += 1;
                        break;
                }
                return returnTicket;
            }
            catch (NullReferenceException)
            {
                return new AITicket();
            }
        }

        public float GetReactionTime(string name)
        {
            // An unknown name throws KeyNotFoundException.
            return AITypes[name].ReactionTime;
        }

    }
}
