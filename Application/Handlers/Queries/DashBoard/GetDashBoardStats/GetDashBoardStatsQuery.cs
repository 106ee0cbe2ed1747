/*
 * Asks for a payer's dashboard counts; an empty UTIN means the signed-in payer.
 */
using Application.Abstractions.Messaging;
using Application.Models.DashboardDtos;

namespace Application.Handlers.Queries.DashBoard.GetDashBoardStats;

public record GetDashBoardStatsQuery(string PayerUtin) : IQuery<DashboardResponseDto>;
