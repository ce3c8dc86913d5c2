// Stand-in for the ixvanor platform: its contracts for the Survey module (entity interfaces, value objects, DTOs and the facade the platform calls).
using System;
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.ObjetosValor;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;

namespace br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor
{
    public enum PublicacaoStatus { Publicado = 1, Despublicado = 2, Inativo = 3 }

    public enum AvaliacaoPesquisaTipo
    {
        Avaliacao = 1,
        Pesquisa = 2,
        Anonima = 3,
        AvaliacaoPesquisa = Anonima,
        Autoavaliacao = 4,
        Feedback = Autoavaliacao,
        DigitalGame = 5,
        NPS = 6,
        PesquisaAvaliadores = 7
    }

    public enum AvaliacaoPesquisaContextoTipo
    {
        Curso = 1,
        CursoOnline = Curso,
        Aula = 2,
        AulaPresencial = Aula,
        CursoPresencial = 3,
        VersaoCursoPresencial = 4,
        TutoriaPresencialOnline = 5,
        Trilha = 6,
        PesquisaTrilha = Trilha,
        GestorLiderado = 7,
        Usuario = 8,
        Area = 9,
        Comprar = 10,
        Matriz = 11,
        Quiz = 12,
        Turma = 13,
        TurmaAplicacao = 14,
        EmailURLSoSQ = 15,
        LivreTermo = 16,
        MembroDoGrupoPulsePerso = 17,
        PesquisaAvulsa = 18
    }

    public enum AvaliacaoPesquisaRespostaStatus
    {
        Ainiciar = 1,
        NaoIniciada = Ainiciar,
        EmAndamento = 2,
        Iniciado = EmAndamento,
        Finalizada = 3,
        Concluida = Finalizada,
        FinalizadaForaDoPrazo = 4,
        Dispensado = 5
    }

    public enum QuestaoTipo
    {
        MultiplaEscolha = 1,
        QuestaoUnicaEscolha = MultiplaEscolha,
        MultiplaEscolhaUmaResposta = MultiplaEscolha,
        MultiplaEscolhaConceito = 2,
        QuestaoMultiplaEscolha = MultiplaEscolhaConceito,
        MultiplaEscolhaVariasRespostas = MultiplaEscolhaConceito,
        Dissertativa = 3,
        QuestaoDissertativa = Dissertativa,
        UmaLinha = Dissertativa,
        DissertativaObjetiva = 4,
        MatrizDissertativa = DissertativaObjetiva,
        MultiplasLinhas = DissertativaObjetiva,
        Matriz = 5,
        MatrizUnicaEscolha = Matriz,
        MatrizOpcoes = Matriz,
        MatrizQualitativa = 6,
        MatrizMultiplaEscolha = MatrizQualitativa,
        MatrizOpcoesVariasRespostas = MatrizQualitativa,
        MatrizInstrutor = 7,
        AvaliacaoAproveitamentoInstrutor = MatrizInstrutor,
        Avaliacao360Grau = MatrizInstrutor,
        Upload = 8,
        QuestaoUpload = Upload,
        UploadArquivo = Upload
    }

    public enum GeneroQuestao { FechadaObjetiva = 1, Aberta = 2, Conteudo = 3 }
    public enum QuestaoAnexoTipo { Imagem = 1, Link = 2, Embed = 3 }
    public enum AvaliacaoPesquisaConfiguracaoNivelEsperado { COMPETENCIAS_QUESTAO = 1, COMPETENCIAS_AVALIACAO = 2 }

    public class AvaliacaoPesquisaContexto
    {
        public AvaliacaoPesquisaContexto(int id, AvaliacaoPesquisaContextoTipo tipo, int? rodadaContexto = null, int? idMatricula = null)
        {
            Id = id;
            Tipo = tipo;
            RodadaContexto = rodadaContexto;
            IdMatricula = idMatricula;
        }

        public AvaliacaoPesquisaContexto(int id, AvaliacaoPesquisaContextoTipo tipo, IAvaliacaoPesquisa avaliacaoPesquisa, int? rodadaContexto)
            : this(id, tipo, rodadaContexto)
        {
        }

        public int Id { get; private set; }
        public AvaliacaoPesquisaContextoTipo Tipo { get; private set; }
        public int? RodadaContexto { get; private set; }
        public int? IdMatricula { get; private set; }
    }
}

namespace br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Enumerators
{
    public enum UsuariosId { UsuarioAnonimo = -1 }
}

namespace br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces
{
    public interface ITraducaoTexto : ITraducao { string Texto { get; } }
    public interface ITraducaoNome : ITraducao { string Nome { get; } }

    public interface IQuestaoCategoria : IEntidadeBase { IEnumerable<ITraducaoNome> Traducoes { get; } }
    public interface IAvaliacaoPesquisaCategoria : IEntidadeBase { IEnumerable<ITraducaoNome> Traducoes { get; } }

    public interface IQuestaoQuesito : IEntidadeBase
    {
        IEnumerable<ITraducaoTexto> Traducoes { get; }
        void AdicionarOuAlterarTraducao(string texto, IIdioma idioma);
    }

    public interface IQuestaoEscala : IEntidadeBase
    {
        IEnumerable<ITraducaoTexto> Traducoes { get; }
        void AdicionarOuAlterarTraducao(string texto, IIdioma idioma);
    }

    public interface IAvaliacaoPesquisaTraducao : ITraducao
    {
        string Titulo { get; }
        string Instrucoes { get; }
        string Agradecimento { get; }
        string FeedbackPositivo { get; }
        string FeedbackNegativo { get; }
        string FeedbackPesquisa { get; }
        string InstrucoesGestor { get; }
        string AgradecimentoGestor { get; }
    }

    public interface IAvaliacaoPesquisa : IEntidadeBase, IConteudoComGanhos
    {
        AvaliacaoPesquisaTipo Tipo { get; }
        PublicacaoStatus Status { get; }
        string ImagemListagem { get; }
        bool? ExibirGabarito { get; }
        IEnumerable<IAvaliacaoPesquisaTraducao> Traducoes { get; }
        IEnumerable<IAvaliacaoPesquisaEtapa> Etapas { get; }
        IEnumerable<IAvaliacaoPesquisaCategoria> Categorias { get; }
        IEnumerable<IUsuario> Usuarios { get; }
        void AlterarStatus(PublicacaoStatus status);
        void AlterarImagemListagem(string imagemListagem);
        IAvaliacaoPesquisaResposta Responder(AvaliacaoPesquisaContexto contexto, IUsuario usuario, IUsuario liderado = null, bool manterStatusAIniciar = false, DateTime? dataLiberacao = null);
        IAvaliacaoPesquisaResposta Responder(AvaliacaoPesquisaContexto contexto, IUsuario usuario, IUsuario liderado, string campoVerificador, bool manterStatusAIniciar = false, DateTime? dataLiberacao = null);
        Progresso ObterProgresso(IUsuario usuario, Servicos.Interfaces.IServicoProgressoAvaliacao servicoProgressoAvaliacao);
        Progresso ObterProgresso(IUsuario usuario, AvaliacaoPesquisaContextoTipo contexto, Servicos.Interfaces.IServicoProgressoAvaliacao servicoProgressoAvaliacao);
    }

    public interface IQuestaoAvaliados
    {
        IQuestao Questao { get; }
        int Peso { get; }
        bool Obrigatoriedade { get; }
        decimal? NotaMaxima { get; }
        List<KeyValuePair<IPessoa, string>> Avaliados { get; }
    }

    public interface IAvaliacaoPesquisaEtapaQuestao : IEntidadeBase
    {
        IQuestao Questao { get; }
        int Peso { get; }
        bool Obrigatoria { get; }
        decimal? NotaMaxima { get; }
        IEnumerable<KeyValuePair<IPessoa, string>> Avaliados { get; }
    }

    public interface IAvaliacaoPesquisaEtapa : IEntidadeBase
    {
        IAvaliacaoPesquisa AvaliacaoPesquisa { get; }
        IEnumerable<ITraducaoTexto> Traducoes { get; }
        IEnumerable<IAvaliacaoPesquisaEtapaQuestao> Questoes { get; }
        decimal? NotaDeCorte { get; }
        int QuantidadeDeQuestoes { get; }
        int QuantidadeDeQuestoesExibida { get; }
        void DefinirQuestoesAvaliados(List<IQuestaoAvaliados> questoes, bool avaliacaoJaFoiRespondida);
        void AdicionarQuestaoExclusiva(IQuestao questao);
        void AlterarNivelAbaixoDaNotaDeCorte(ICargoCompetenciaNivel nivel);
        void AlterarNivelAcimaDaNotaDeCorte(ICargoCompetenciaNivel nivel);
    }

    public interface IQuestaoTraducao : ITraducao
    {
        string Questao { get; }
        QuestaoAnexoTipo? AnexoTipo { get; }
        string Anexo { get; }
        void Anexar(QuestaoAnexoTipo tipo, string anexo);
    }

    public interface IQuestaoMultiplaEscolhaAlternativa : IEntidadeBase
    {
        IEnumerable<ITraducaoTexto> Traducoes { get; }
        bool EhCorreta { get; }
        decimal? Peso { get; }
        bool PedirJustificativa { get; }
        bool JustificativaObrigatoria { get; }
        void AdicionarTraducao(string texto, IIdioma idioma);
        void AlterarTraducao(string texto, IIdioma idioma);
        void AlterarConfiguracaoDeJustificativa(bool pedirJustificativa, bool justificativaObrigatoria);
        void AlterarPeso(decimal? peso);
    }

    public interface IQuestaoMultiplaEscolha
    {
        IEnumerable<IQuestaoMultiplaEscolhaAlternativa> Alternativas { get; }
        bool HabilitarOutros { get; }
    }

    public interface ITraducaoMatriz : ITraducaoTexto { void AlterarTraducao(string texto); }

    public interface IQuestaoMatrizOpcoesColuna : IEntidadeBase
    {
        int Ordem { get; }
        IEnumerable<ITraducaoMatriz> Traducoes { get; }
        void AdicionarTraducao(string texto, IIdioma idioma);
    }

    public interface IQuestaoMatrizOpcoesCelula : IEntidadeBase
    {
        IQuestaoMatrizOpcoesColuna Coluna { get; }
        bool EhCorreta { get; }
        decimal? Peso { get; }
        void AlterarPeso(decimal? peso);
    }

    public interface IQuestaoMatrizOpcoesLinha : IEntidadeBase
    {
        int Ordem { get; }
        IEnumerable<ITraducaoMatriz> Traducoes { get; }
        IEnumerable<IQuestaoMatrizOpcoesCelula> Celulas { get; }
        void AdicionarTraducao(string texto, IIdioma idioma);
    }

    public interface IQuestaoMatrizOpcoes
    {
        IEnumerable<IQuestaoMatrizOpcoesColuna> Colunas { get; }
        IEnumerable<IQuestaoMatrizOpcoesLinha> Linhas { get; }
    }

    public interface IQuestaoMatrizInstrutorQuesito { IQuestaoQuesito Quesito { get; } }
    public interface IQuestaoMatrizInstrutorEscala { IQuestaoEscala Escala { get; } }

    public interface IQuestaoMatrizInstrutor
    {
        IEnumerable<IQuestaoMatrizInstrutorQuesito> Quesitos { get; }
        IEnumerable<IQuestaoMatrizInstrutorEscala> Escalas { get; }
        void AlterarListaDeQuesitos(List<IQuestaoQuesito> quesitos);
    }

    public interface IQuestaoDissertativa
    {
        bool LinhaUnica { get; }
        decimal? Peso { get; }
        void AlterarPeso(decimal? peso);
    }

    public interface IQuestaoUpload
    {
        decimal? Peso { get; }
        void AlterarPeso(decimal? peso);
    }

    public interface IQuestao : IEntidadeBase
    {
        QuestaoTipo Tipo { get; }
        GeneroQuestao Genero { get; }
        int? NivelDeDificuldade { get; }
        IQuestao QuestaoPai { get; }
        IAvaliacaoPesquisaEtapa AvaliacaoPesquisaEtapa { get; set; }
        IEnumerable<IQuestaoTraducao> Traducoes { get; }
        IEnumerable<IQuestaoCategoria> Categorias { get; }
        IEnumerable<ICompetenciaIndicador> Indicadores { get; }
        IQuestaoMultiplaEscolha MultiplaEscolha { get; }
        IQuestaoMatrizOpcoes MatrizOpcoes { get; }
        IQuestaoMatrizInstrutor MatrizInstrutor { get; }
        IQuestaoDissertativa Dissertativa { get; }
        IQuestaoUpload Upload { get; }
        IQuestao Clonar(IAvaliacaoPesquisaEtapa etapa);
    }

    public interface IRespostaCorrigivel { bool EstaCerta { get; } }

    public interface IAvaliacaoPesquisaEtapaResposta : IEntidadeBase
    {
        IAvaliacaoPesquisaEtapa Etapa { get; }
        bool Encerrada { get; }
        decimal Progresso { get; }
        decimal? Nota { get; }
        IEnumerable<IRespostaCorrigivel> RespostasMultiplaEscolhas { get; }
        IEnumerable<IRespostaCorrigivel> RespostasMatrizOpcoes { get; }
        IEnumerable<IAvaliacaoPesquisaEtapaQuestao> QuestoesNaoRespondidas { get; }
        bool? AQuestaoFoiRespondidaCorretamente(int idQuestao);
        void ResponderQuestaoDissertativa(int idQuestao, string resposta);
        void ResponderQuestaoUpload(int idQuestao, string nomeArquivo);
        void ResponderQuestaoMultiplaEscolha(int idQuestao, int idAlternativa, string justificativa, bool selecionar);
        void ResponderQuestaoMultiplaEscolha(int idQuestao, string respostaOutros);
        void DesmarcarOpcaoOutros(int idQuestao);
        void RemoverRespostaDeUmaQuestaoDeMultiplaEscolha(int idQuestao);
        void ResponderQuestaoMatrizOpcoes(int idQuestao, int idCelula, bool selecionar);
        void ResponderQuestaoMatrizInstrutor(int idQuestao, IQuestaoQuesito quesito, IQuestaoEscala escala, IPessoa instrutor, int ordem);
    }

    public interface IAvaliacaoPesquisaRespostaCompetencia
    {
        ICompetencia Competencia { get; }
        decimal? Nota { get; }
    }

    public interface IAvaliacaoPesquisaResposta : IEntidadeBase
    {
        IAvaliacaoPesquisa AvaliacaoPesquisa { get; }
        IUsuario Usuario { get; }
        IUsuario Liderado { get; }
        AvaliacaoPesquisaContexto Contexto { get; }
        AvaliacaoPesquisaRespostaStatus Status { get; }
        decimal? Nota { get; }
        DateTime? DataInicio { get; }
        DateTime? DataFinalizacao { get; }
        string CampoVerificador { get; }
        bool CorrecaoPendente { get; }
        bool FoiRealizada { get; }
        IAvaliacaoPesquisaEtapaResposta EtapaAtual { get; }
        IAvaliacaoPesquisaEtapaResposta EtapaAnterior { get; }
        IEnumerable<IAvaliacaoPesquisaEtapaResposta> RespostasDasEtapas { get; }
        IEnumerable<IAvaliacaoPesquisaRespostaCompetencia> AvaliacaoPesquisaRespostaCompetencias { get; }
        void AtualizarStatusParaEmAndamento();
        void AtualizarStatusParaDispensado();
        void AtualizarDataInicio();
        void CalcularNotaAvaliacaoCorrigida();
        void RecriarAvaliacaoPesquisaResposta();
    }

    public interface IAvalPesqRespostaConsolidada : IEntidadeBase
    {
        int IdAvaliacaoPesquisaResposta { get; }
        int IdAvaliacaoPesquisa { get; }
        int IdUsuario { get; }
        AvaliacaoPesquisaContextoTipo ContextoTipo { get; }
        int IdContexto { get; }
        AvaliacaoPesquisaRespostaStatus Status { get; }
        decimal? Nota { get; }
        DateTime? DataInicio { get; }
        DateTime? DataFinalizacao { get; }
    }
}

namespace br.ixvanor.produto.core.dominio.Produtos.Survey.Servicos.Interfaces
{
    public interface IServicoProgressoAvaliacao
    {
        Progresso ObterProgresso(IAvaliacaoPesquisa avaliacaoPesquisa, IUsuario usuario, AvaliacaoPesquisaContextoTipo? contexto = null);
    }
}
