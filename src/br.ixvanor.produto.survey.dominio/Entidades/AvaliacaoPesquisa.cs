/*
 * Models an assessment or survey definition as an aggregate: it owns per-language text records,
 * ordered stages, assigned users, categories, competencies, rewards and dismissal records, and its
 * methods change them in place. Both constructors set type and status, wrap the given categories
 * and create the first translation, so a new instance starts with one translation for the given
 * language. Responder creates a response bound to this instance and starts it, and progress
 * queries are passed to a service given by the caller. Dismissal records are kept here, keyed by
 * response reference, and undoing one also makes the response recompute its own status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.ObjetosValor;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Servicos.Interfaces;

namespace br.ixvanor.produto.survey.dominio.Entidades
{
    public class AvaliacaoPesquisa : EntidadeBase, IAvaliacaoPesquisa
    {
        /// <summary>
        /// Each language has at most one entry here, because AdicionarOuAlterarTraducao reuses the
        /// entry whose language Id matches instead of adding another.
        /// </summary>
        private readonly List<AvaliacaoPesquisaTraducao> _traducoes = new List<AvaliacaoPesquisaTraducao>();
        private readonly List<AvaliacaoPesquisaEtapa> _etapas = new List<AvaliacaoPesquisaEtapa>();
        private readonly List<IUsuario> _usuarios = new List<IUsuario>();
        private readonly List<AvaliacaoPesquisaDispensa> _dispensas = new List<AvaliacaoPesquisaDispensa>();
        /// <summary>
        /// Not readonly because AlterarCategorias replaces the whole list, wrapping each category
        /// in a link object that points back to this instance.
        /// </summary>
        private List<AvalPesquisaAvalCategoria> _categorias = new List<AvalPesquisaAvalCategoria>();
        /// <summary>
        /// Replaced as a whole by AlterarCompetencias; Finalizar on a response reads it to build
        /// per-competency grade slots.
        /// </summary>
        private List<ICompetencia> _competencias = new List<ICompetencia>();
        /// <summary>
        /// Replaced as a whole by DefinirGanhos with a list built from the argument.
        /// </summary>
        private List<IMoedaValor> _ganhos = new List<IMoedaValor>();

        /// <summary>
        /// Game-type constructor: the type is fixed to DigitalGame, and the translation gets the
        /// title, positive and negative feedback and survey feedback, while the instruction and
        /// thanks fields are passed as null.
        /// </summary>
        public AvaliacaoPesquisa(string titulo, string feedbackPositivo, string feedbackNegativo, IIdioma idioma, IEnumerable<IAvaliacaoPesquisaCategoria> categorias, PublicacaoStatus status, string feedbackPesquisa)
        {
            Tipo = AvaliacaoPesquisaTipo.DigitalGame;
            Status = status;
            AlterarCategorias(categorias);
            AdicionarOuAlterarTraducao(titulo, idioma, null, null, feedbackPositivo, feedbackNegativo, null, null, feedbackPesquisa);
        }

        /// <summary>
        /// General constructor: the caller chooses the type, and the translation gets instructions,
        /// thanks and their manager variants, while every feedback field stays null.
        /// </summary>
        public AvaliacaoPesquisa(string titulo, string instrucoes, string agradecimento, IIdioma idioma, AvaliacaoPesquisaTipo tipo, IEnumerable<IAvaliacaoPesquisaCategoria> categorias, PublicacaoStatus status, string instrucoesGestor, string agradecimentoGestor)
        {
            Tipo = tipo;
            Status = status;
            AlterarCategorias(categorias);
            AdicionarOuAlterarTraducao(titulo, idioma, instrucoes, agradecimento, null, null, instrucoesGestor, agradecimentoGestor, null);
        }

        public AvaliacaoPesquisaTipo Tipo { get; private set; }
        public PublicacaoStatus Status { get; private set; }
        public string ImagemListagem { get; private set; }
        public bool? ExibirGabarito { get; private set; }
        public bool ExibirResultados { get; private set; }
        public int QuantidadeDeTentativas { get; private set; }
        public AvaliacaoPesquisaConfiguracaoNivelEsperado ConfiguracaoNivelEsperado { get; private set; }
        public IEnumerable<IAvaliacaoPesquisaTraducao> Traducoes => _traducoes;
        public IEnumerable<IAvaliacaoPesquisaEtapa> Etapas => _etapas;
        public IEnumerable<IAvaliacaoPesquisaCategoria> Categorias => _categorias.Select(x => x.Categoria);
        public IEnumerable<AvalPesquisaAvalCategoria> AvaliacaoPesquisaCategorias => _categorias;
        public IEnumerable<IUsuario> Usuarios => _usuarios;
        public IEnumerable<ICompetencia> Competencias => _competencias;
        public IEnumerable<IMoedaValor> Ganhos => _ganhos;
        public IEnumerable<AvaliacaoPesquisaDispensa> Dispensas => _dispensas;

        /// <summary>
        /// Upsert by language Id: finds the translation for the language, creating and appending
        /// one if absent, then overwrites all eight text fields. Every field is replaced, so
        /// passing null clears it; for example, the general constructor leaves FeedbackPositivo
        /// null. A null idioma throws when its Id is read.
        /// </summary>
        public void AdicionarOuAlterarTraducao(string titulo, IIdioma idioma, string instrucoes, string agradecimento, string feedbackPositivo, string feedbackNegativo, string instrucoesGestor, string agradecimentoGestor, string feedbackPesquisa)
        {
            var traducao = _traducoes.FirstOrDefault(x => x.Idioma.Id == idioma.Id);
            if (traducao == null)
            {
                traducao = new AvaliacaoPesquisaTraducao(idioma);
                _traducoes.Add(traducao);
            }

            traducao.Alterar(titulo, instrucoes, agradecimento, feedbackPositivo, feedbackNegativo, instrucoesGestor, agradecimentoGestor, feedbackPesquisa);
        }

        /// <summary>
        /// Replaces the full set, so earlier links are dropped; a null argument throws from Select.
        /// </summary>
        public void AlterarCategorias(IEnumerable<IAvaliacaoPesquisaCategoria> categorias)
        {
            _categorias = categorias.Select(x => new AvalPesquisaAvalCategoria(this, x)).ToList();
        }

        public void AlterarStatus(PublicacaoStatus status)
        {
            Status = status;
        }

        public void AlterarImagemListagem(string imagemListagem)
        {
            ImagemListagem = imagemListagem;
        }

        public void AlterarExibirGabarito(bool? exibirGabarito)
        {
            ExibirGabarito = exibirGabarito;
        }

        public void AlterarExibirResultados(bool exibirResultados)
        {
            ExibirResultados = exibirResultados;
        }

        public void AlterarQuantidadeDeTentativas(int quantidadeDeTentativas)
        {
            QuantidadeDeTentativas = quantidadeDeTentativas;
        }

        public void AlterarCompetencias(IEnumerable<ICompetencia> competencias)
        {
            _competencias = competencias.ToList();
        }

        public void AlterarConfiguracaoNivelEsperado(AvaliacaoPesquisaConfiguracaoNivelEsperado configuracaoNivelEsperado)
        {
            ConfiguracaoNivelEsperado = configuracaoNivelEsperado;
        }

        public void DefinirGanhos(IEnumerable<IMoedaValor> ganhos)
        {
            _ganhos = ganhos.ToList();
        }

        /// <summary>
        /// A new stage's order is one above the current maximum. With no stages, DefaultIfEmpty
        /// yields 0 and the first stage gets 1; with orders 1, 2 and 5 the next is 6. Orders are
        /// never renumbered, so removals leave gaps.
        /// </summary>
        public AvaliacaoPesquisaEtapa AdicionarEtapa(List<KeyValuePair<IIdioma, string>> traducoes, decimal? notaDeCorte, int quantidadeDeQuestoes, bool questoesAleatorias, bool alternativasAleatorias, AvaliacaoPesquisaEtapaTipo tipo, int quantidadeDeQuestoesExibida)
        {
            var etapa = new AvaliacaoPesquisaEtapa(this, tipo, _etapas.Select(x => x.Ordem).DefaultIfEmpty().Max() + 1);
            etapa.Alterar(traducoes, notaDeCorte, quantidadeDeQuestoes, questoesAleatorias, alternativasAleatorias, quantidadeDeQuestoesExibida);
            _etapas.Add(etapa);
            return etapa;
        }

        /// <summary>
        /// First throws InvalidOperationException when no stage has the given Id.
        /// </summary>
        public void AlterarEtapa(int idEtapa, List<KeyValuePair<IIdioma, string>> traducoes, decimal? notaDeCorte, int quantidadeDeQuestoes, bool questoesAleatorias, bool alternativasAleatorias, int quantidadeDeQuestoesExibida)
        {
            _etapas.First(x => x.Id == idEtapa).Alterar(traducoes, notaDeCorte, quantidadeDeQuestoes, questoesAleatorias, alternativasAleatorias, quantidadeDeQuestoesExibida);
        }

        /// <summary>
        /// Removing an unknown Id changes nothing, and the remaining stage orders stay as they are.
        /// </summary>
        public void RemoverEtapa(int idEtapa)
        {
            _etapas.RemoveAll(x => x.Id == idEtapa);
        }

        /// <summary>
        /// Adds only users whose Id is not already in the list, so repeating a call with the same
        /// users adds nothing.
        /// </summary>
        public void AdicionarUsuarios(IEnumerable<IUsuario> usuarios)
        {
            _usuarios.AddRange(usuarios.Where(x => _usuarios.All(y => y.Id != x.Id)));
        }

        /// <summary>
        /// Ids are collected first so removal compares by Id rather than by reference; users that
        /// are not present are ignored.
        /// </summary>
        public void RemoverUsuarios(IEnumerable<IUsuario> usuarios)
        {
            var ids = usuarios.Select(x => x.Id).ToList();
            _usuarios.RemoveAll(x => ids.Contains(x.Id));
        }

        /// <summary>
        /// Duplicate detection compares response references, so at most one record is kept for each
        /// response object.
        /// </summary>
        public void DispensarUsuario(int idUsuarioLogado, IAvaliacaoPesquisa avaliacaoPesquisa, IAvaliacaoPesquisaResposta avaliacaoPesquisaResposta)
        {
            if (_dispensas.All(x => x.AvaliacaoPesquisaResposta != avaliacaoPesquisaResposta))
                _dispensas.Add(new AvaliacaoPesquisaDispensa(idUsuarioLogado, avaliacaoPesquisaResposta));
        }

        /// <summary>
        /// Removes this response's dismissal records, then has the response recompute its status
        /// from its own dates. The cast needs the concrete AvaliacaoPesquisaResposta type and
        /// throws InvalidCastException otherwise.
        /// </summary>
        public void DesfazerDispensaUsuario(int idUsuarioLogado, IAvaliacaoPesquisa avaliacaoPesquisa, IAvaliacaoPesquisaResposta avaliacaoPesquisaResposta)
        {
            _dispensas.RemoveAll(x => x.AvaliacaoPesquisaResposta == avaliacaoPesquisaResposta);
            ((AvaliacaoPesquisaResposta)avaliacaoPesquisaResposta).DesfazerDispensa();
        }

        /// <summary>
        /// Forwards to the full overload with a null verification field.
        /// </summary>
        public IAvaliacaoPesquisaResposta Responder(AvaliacaoPesquisaContexto contexto, IUsuario usuario, IUsuario liderado = null, bool manterStatusAIniciar = false, DateTime? dataLiberacao = null)
        {
            return Responder(contexto, usuario, liderado, null, manterStatusAIniciar, dataLiberacao);
        }

        /// <summary>
        /// The new response is not added to any collection here; the caller keeps it. Iniciar sets
        /// its status and opens its first stage, so with manterStatusAIniciar true it stays in the
        /// not-started status with no start date.
        /// </summary>
        public IAvaliacaoPesquisaResposta Responder(AvaliacaoPesquisaContexto contexto, IUsuario usuario, IUsuario liderado, string campoVerificador, bool manterStatusAIniciar = false, DateTime? dataLiberacao = null)
        {
            var resposta = new AvaliacaoPesquisaResposta(this, contexto, usuario, campoVerificador, liderado, dataLiberacao);
            resposta.Iniciar(manterStatusAIniciar);
            return resposta;
        }

        /// <summary>
        /// Progress comes from the passed service, not from state held in this entity.
        /// </summary>
        public Progresso ObterProgresso(IUsuario usuario, IServicoProgressoAvaliacao servicoProgressoAvaliacao)
        {
            return servicoProgressoAvaliacao.ObterProgresso(this, usuario);
        }

        public Progresso ObterProgresso(IUsuario usuario, AvaliacaoPesquisaContextoTipo contexto, IServicoProgressoAvaliacao servicoProgressoAvaliacao)
        {
            return servicoProgressoAvaliacao.ObterProgresso(this, usuario, contexto);
        }
    }

    public class AvaliacaoPesquisaTraducao : EntidadeBase, IAvaliacaoPesquisaTraducao
    {
        public AvaliacaoPesquisaTraducao(IIdioma idioma)
        {
            Idioma = idioma;
        }

        public IIdioma Idioma { get; private set; }
        public string Titulo { get; private set; }
        public string Instrucoes { get; private set; }
        public string Agradecimento { get; private set; }
        public string FeedbackPositivo { get; private set; }
        public string FeedbackNegativo { get; private set; }
        public string FeedbackPesquisa { get; private set; }
        public string InstrucoesGestor { get; private set; }
        public string AgradecimentoGestor { get; private set; }

        public void Alterar(string titulo, string instrucoes, string agradecimento, string feedbackPositivo, string feedbackNegativo, string instrucoesGestor, string agradecimentoGestor, string feedbackPesquisa)
        {
            Titulo = titulo;
            Instrucoes = instrucoes;
            Agradecimento = agradecimento;
            FeedbackPositivo = feedbackPositivo;
            FeedbackNegativo = feedbackNegativo;
            InstrucoesGestor = instrucoesGestor;
            AgradecimentoGestor = agradecimentoGestor;
            FeedbackPesquisa = feedbackPesquisa;
        }
    }

    /// <summary>
    /// Records who dismissed which response and when; CriadoEm takes local time from DateTime.Now.
    /// </summary>
    public class AvaliacaoPesquisaDispensa : EntidadeBase
    {
        public AvaliacaoPesquisaDispensa(int idUsuarioLogado, IAvaliacaoPesquisaResposta avaliacaoPesquisaResposta)
        {
            IdUsuarioLogado = idUsuarioLogado;
            AvaliacaoPesquisaResposta = avaliacaoPesquisaResposta;
            CriadoEm = DateTime.Now;
        }

        public int IdUsuarioLogado { get; private set; }
        public IAvaliacaoPesquisaResposta AvaliacaoPesquisaResposta { get; private set; }
        public DateTime CriadoEm { get; private set; }
    }
}
