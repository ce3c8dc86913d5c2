// Stand-in for the ixvanor platform: the DTOs of its Survey contracts.
using System;
using System.Collections.Generic;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Produtos.Survey.ObjetosValor;

namespace br.ixvanor.produto.core.dominio.Produtos.Survey.DTO
{
    public class IdiomaDTO
    {
        public int Id { get; set; }
    }

    public class QuestaoDTO
    {
        public int Id { get; set; }
        public IdiomaDTO Idioma { get; set; }
        public int IdTipo { get; set; }
        public GeneroQuestao Genero { get; set; }
        public string Texto { get; set; }
        public int? NivelDeDificuldade { get; set; }
        public bool PossuiRespostaCorreta { get; set; }
        public List<int> Categorias { get; set; } = new List<int>();
        public List<int> Indicadores { get; set; } = new List<int>();
        public int? IdAvaliacaoPesquisa { get; set; }
        public int IdEtapa { get; set; }
        public KeyValuePair<string, string>? Imagem { get; set; }
        public string Link { get; set; }
        public string Embed { get; set; }
        public QuestaoMultiplaEscolhaDTO MultiplaEscolha { get; set; }
        public QuestaoDissertativaDTO Dissertativa { get; set; }
        public QuestaoUploadDTO Upload { get; set; }
        public QuestaoMatrizDTO Matriz { get; set; }
        public QuestaoMatrizInstrutorDTO MatrizInstrutor { get; set; }
    }

    public class QuestaoMultiplaEscolhaDTO
    {
        public bool HabilitarOutros { get; set; }
        public List<QuestaoAlternativaDTO> Alternativas { get; set; } = new List<QuestaoAlternativaDTO>();
    }

    public class QuestaoAlternativaDTO
    {
        public int Id { get; set; }
        public string Texto { get; set; }
        public bool EhCorreta { get; set; }
        public decimal? Peso { get; set; }
        public bool PedirJustificativa { get; set; }
        public bool JustificativaObrigatoria { get; set; }
    }

    public class QuestaoDissertativaDTO
    {
        public bool LinhaUnica { get; set; }
        public decimal? Peso { get; set; }
    }

    public class QuestaoUploadDTO
    {
        public decimal? Peso { get; set; }
    }

    public class QuestaoMatrizDTO
    {
        public List<QuestaoMatrizColunaDTO> Colunas { get; set; } = new List<QuestaoMatrizColunaDTO>();
        public List<QuestaoMatrizLinhaDTO> Linhas { get; set; } = new List<QuestaoMatrizLinhaDTO>();
    }

    public class QuestaoMatrizColunaDTO
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string Texto { get; set; }
    }

    public class QuestaoMatrizLinhaDTO
    {
        public int Id { get; set; }
        public string Texto { get; set; }
        public List<QuestaoMatrizCelulaDTO> Celulas { get; set; } = new List<QuestaoMatrizCelulaDTO>();
    }

    public class QuestaoMatrizCelulaDTO
    {
        public Guid ColunaGuid { get; set; }
        public int Linha { get; set; }
        public int Coluna { get; set; }
        public bool EhCorreta { get; set; }
        public decimal? Peso { get; set; }
    }

    public class QuestaoMatrizInstrutorDTO
    {
        public List<KeyValuePair<int, string>> Quesitos { get; set; } = new List<KeyValuePair<int, string>>();
        public List<KeyValuePair<int, string>> Escalas { get; set; } = new List<KeyValuePair<int, string>>();
    }

    public class FiltrosListagemQuestoesDTO
    {
        public string PalavraChave { get; set; }
        public List<QuestaoTipo> Tipos { get; set; } = new List<QuestaoTipo>();
        public List<int> IdsCategorias { get; set; } = new List<int>();
        public List<int> IdsIndicadores { get; set; } = new List<int>();
        public int ProximaPagina { get; set; } = 1;
        public int RegistrosPorPagina { get; set; } = 10;
    }

    public class DispensarDTO
    {
        public int IdUsuarioLogado { get; set; }
        public IAvaliacaoPesquisa AvaliacaoPesquisa { get; set; }
        public IAvaliacaoPesquisaResposta AvaliacaoPesquisaResposta { get; set; }
        public DateTime CriadoEm { get; set; } = DateTime.Now;
    }

    public class UsuarioContextoDTO
    {
        public int IdUsuario { get; set; }
        public int IdContexto { get; set; }
        public AvaliacaoPesquisaContextoTipo TipoContexto { get; set; }
        public int? IdMatricula { get; set; }
    }

    public class RespostaPesquisaAnonimaDTO
    {
        public int IdQuestao { get; set; }
        public QuestaoTipo Tipo { get; set; }
        public string Dissertativa { get; set; }
        public string ArquivoBase64 { get; set; }
        public byte[] Upload { get; set; }
        public string Extensao { get; set; }
        public string NomeArquivo { get; set; }
        public int IdAlternativa { get; set; }
        public string Justificativa { get; set; }
        public string Outros { get; set; }
        public int IdCelula { get; set; }
        public int IdQuesito { get; set; }
        public int IdEscala { get; set; }
        public int IdInstrutor { get; set; }
        public int Ordem { get; set; }
    }
}

namespace br.ixvanor.produto.core.dominio.DTO.Produtos.Survey
{
    public class AvaliacaoPesquisaRespostaDTO
    {
        public int IdAvaliacaoPesquisaResposta { get; set; }
        public int IdAvaliacaoPesquisa { get; set; }
        public int IdAvaliacaoPesquisaEtapaResposta { get; set; }
        public int IdUsuario { get; set; }
        public string Nome { get; set; }
        public DateTime? DataFinalizacao { get; set; }
        public AvaliacaoPesquisaRespostaStatus Status { get; set; }
    }

    public class AvaliacaoPesquisaQuestaoRespostaDTO
    {
        public int IdQuestao { get; set; }
        public string Questao { get; set; }
        public QuestaoTipo Tipo { get; set; }
        public int IdUsuario { get; set; }
        public string Resposta { get; set; }
        public decimal? NotaMaxima { get; set; }
        public decimal? Nota { get; set; }
    }
}
