// Stand-in for the ixvanor platform: the Survey events it listens to.
using System;
using System.Collections.Generic;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;

namespace br.ixvanor.produto.core.eventos.Produtos.Survey
{
    public abstract class EventoAvaliacaoPesquisa
    {
        protected EventoAvaliacaoPesquisa(int idAvaliacaoPesquisa)
        {
            IdAvaliacaoPesquisa = idAvaliacaoPesquisa;
        }

        public int IdAvaliacaoPesquisa { get; }
    }

    public class AvaliacaoPesquisaCriada : EventoAvaliacaoPesquisa { public AvaliacaoPesquisaCriada(int id) : base(id) { } }
    public class AvaliacaoPesquisaAlterada : EventoAvaliacaoPesquisa { public AvaliacaoPesquisaAlterada(int id) : base(id) { } }
    public class AvaliacaoPesquisaInativada : EventoAvaliacaoPesquisa { public AvaliacaoPesquisaInativada(int id) : base(id) { } }

    public class UsuariosAdicionadosNaAvaliacaoOuPesquisa : EventoAvaliacaoPesquisa
    {
        public UsuariosAdicionadosNaAvaliacaoOuPesquisa(int id, List<int> idsUsuarios) : base(id) { IdsUsuarios = idsUsuarios; }
        public List<int> IdsUsuarios { get; }
    }

    public class UsuariosRemovidosDaAvaliacaoOuPesquisa : EventoAvaliacaoPesquisa
    {
        public UsuariosRemovidosDaAvaliacaoOuPesquisa(int id, List<int> idsUsuarios) : base(id) { IdsUsuarios = idsUsuarios; }
        public List<int> IdsUsuarios { get; }
    }

    public class AvaliacaoConcluida : EventoAvaliacaoPesquisa
    {
        public AvaliacaoConcluida(int idContexto, int tipoContexto, int? rodadaContexto, int idUsuario, int tipoAvaliacao, int idAvaliacaoPesquisa) : base(idAvaliacaoPesquisa)
        {
            IdContexto = idContexto;
            TipoContexto = tipoContexto;
            RodadaContexto = rodadaContexto;
            IdUsuario = idUsuario;
            TipoAvaliacao = tipoAvaliacao;
        }

        public int IdContexto { get; }
        public int TipoContexto { get; }
        public int? RodadaContexto { get; }
        public int IdUsuario { get; }
        public int TipoAvaliacao { get; }
    }

    public class AvaliacaoConcluidaNotaCompetencia
    {
        public AvaliacaoConcluidaNotaCompetencia(int idUsuario, int idCompetencia, decimal nota)
        {
            IdUsuario = idUsuario;
            IdCompetencia = idCompetencia;
            Nota = nota;
        }

        public int IdUsuario { get; }
        public int IdCompetencia { get; }
        public decimal Nota { get; }
    }

    public class ObrigarOuDesobrigarAvaliacao
    {
        public ObrigarOuDesobrigarAvaliacao(bool obrigar, List<AcaoDetalhe> acoes)
        {
            Obrigar = obrigar;
            Acoes = acoes;
        }

        public bool Obrigar { get; }
        public List<AcaoDetalhe> Acoes { get; }

        public class AcaoDetalhe
        {
            public int IdUsuarioLogado { get; set; }
            public IAvaliacaoPesquisa AvaliacaoPesquisa { get; set; }
            public IAvaliacaoPesquisaResposta AvaliacaoPesquisaResposta { get; set; }
            public DateTime CriadoEm { get; set; }
            public int idCursoContexto { get; set; }
        }
    }
}
