/*
 * Contract to queue a cook message for a cooking place, returning its state, and to remove a
 * queued message by its id.
 */
using System;
using LormeDor.ScoreboardWinService.Configs;
using LormeDor.ScoreboardWinService.Models;

namespace LormeDor.ScoreboardWinService.Services
{
    public interface ICookScoreboardService
    {
        RstrState QueueMessage(string message, CookingPlace place);
        void DequeueMessage(Guid id);
    }
}
